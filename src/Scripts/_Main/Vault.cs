using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

// The item vault (Main.vault): every CriticalBlueprint by id, read from Resources/Data/Vault. A table: the header names
// CriticalBlueprint members (weaponDfn.<field> for a weapon's ZBallistic), one item a row; an empty cell keeps the default.
public class Vault
{
	public Dictionary<int, CriticalBlueprint> stockpile = new Dictionary<int, CriticalBlueprint>();

	public Vault()
	{
		string[] lines = Resources.Load<TextAsset>("Data/Vault").text.Split('\n');
		string[] header = lines[0].Trim().Split(',');
		for (int i = 1; i < lines.Length; i++)
		{
			string[] cells = lines[i].Trim().Split(',');
			if (cells.Length < header.Length)
			{
				continue;
			}
			CriticalBlueprint bp = new CriticalBlueprint();
			for (int n = 0; n < header.Length; n++)
			{
				if (cells[n].Length > 0)
				{
					Set(bp, header[n], cells[n]);
				}
			}
			if (bp.weaponDfn != null)
			{
				bp.weaponDfn.codename = bp.name;
			}
			stockpile.Add(bp.id, bp);
		}
	}

	public CriticalBlueprint GetFromID(int id)
	{
		CriticalBlueprint bp;
		stockpile.TryGetValue(id, out bp);
		return bp;
	}

	// The standard item of a kind: the lowest id of that type (default loadout, armour type of a variant without armour).
	public CriticalBlueprint FirstOf(CriticalBlueprint.SpecificType type)
	{
		CriticalBlueprint first = null;
		foreach (CriticalBlueprint bp in stockpile.Values)
		{
			if (bp.specificType == type && (first == null || bp.id < first.id))
			{
				first = bp;
			}
		}
		return first;
	}

	// Sets a member by path ("weaponDfn.salvo.count"), making the objects on the way.
	static void Set(object target, string path, string value)
	{
		string[] names = path.Split('.');
		for (int i = 0; i < names.Length; i++)
		{
			FieldInfo f = target.GetType().GetField(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			PropertyInfo p = f == null ? target.GetType().GetProperty(names[i]) : null;
			Type t = f != null ? f.FieldType : p.PropertyType;
			object v;
			if (i < names.Length - 1)
			{
				v = (f != null ? f.GetValue(target) : p.GetValue(target)) ?? Activator.CreateInstance(t);
			}
			else
			{
				v = t.IsEnum ? Enum.Parse(t, value) : Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
			}
			if (f != null)
			{
				f.SetValue(target, v);
			}
			else
			{
				p.SetValue(target, v);
			}
			target = v;
		}
	}
}
