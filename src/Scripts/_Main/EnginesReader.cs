using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// BattleTech's engine table: engine and gyro tons by engine rating, read from Resources/Data/Engines (one rating a row).
public class EnginesReader
{
	public class Row
	{
		public int Rate;
		public float Std, XL, XXL, Light, Compact, ICE, Cell, Fission, Gyro, XLGyro, CompactGyro, HDGyro;
	}

	private Dictionary<int, Row> rows = new Dictionary<int, Row>();

	public EnginesReader()
	{
		string[] lines = Resources.Load<TextAsset>("Data/Engines").text.Split('\n');
		for (int i = 1; i < lines.Length; i++)
		{
			string[] c = lines[i].Trim().Split(',');
			if (c.Length < 13)
			{
				continue;
			}
			float[] f = new float[c.Length];
			for (int n = 0; n < c.Length; n++)
			{
				f[n] = float.Parse(c[n], CultureInfo.InvariantCulture);
			}
			rows[(int)f[0]] = new Row { Rate = (int)f[0], Std = f[1], XL = f[2], XXL = f[3], Light = f[4], Compact = f[5], ICE = f[6], Cell = f[7], Fission = f[8],
				Gyro = f[9], XLGyro = f[10], CompactGyro = f[11], HDGyro = f[12] };
		}
	}

	// The row of that rating, or null when the table has none (ratings go by 5 from 10 to 500).
	public Row Find_Rate(int rate)
	{
		Row row;
		rows.TryGetValue(rate, out row);
		return row;
	}
}
