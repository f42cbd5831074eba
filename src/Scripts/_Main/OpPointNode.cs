using System.Collections.Generic;
using UnityEngine;

// An op point (drop point) of the current area, standing in the world where its AreaAsset says. Like a networked
// AI unit, it is run by the client that deployed its asset (NetAILocal) and mirrored by the others (NetAIRemote).
public class OpPointNode : MonoBehaviour
{
	public UnitEntity.ControlMode controlMode = UnitEntity.ControlMode.NetAIRemote;
	public AreaAsset localAsset;

	internal static OpPointNode SpawnNetAILocal(Vector3 position, AreaAsset asset)
	{
		return Spawn(position, asset, UnitEntity.ControlMode.NetAILocal);
	}
	internal static OpPointNode SpawnNetAIRemote(Vector3 position, AreaAsset asset)
	{
		return Spawn(position, asset, UnitEntity.ControlMode.NetAIRemote);
	}
	static OpPointNode Spawn(Vector3 position, AreaAsset asset, UnitEntity.ControlMode mode)
	{
		GameObject go = new GameObject("OpPoint " + asset.nameIndex);
		go.transform.position = position;
		go.transform.rotation = Quaternion.Euler(0f, asset.angle, 0f);
		OpPointNode node = go.AddComponent<OpPointNode>();
		node.localAsset = asset;
		node.controlMode = mode;
		Main.reader.opPointNodes.Add(node);
		if (MainUI.mainUI != null && MainUI.mainUI.capturePanel != null)
		{
			MainUI.mainUI.capturePanel.ReRegisterNodes();
		}
		return node;
	}

	public static OpPointNode NextOpPoint(List<OpPointNode> nodes, OpPointNode current)
	{
		return nodes[(nodes.IndexOf(current) + 1) % nodes.Count];
	}
	public static OpPointNode PrevOpPoint(List<OpPointNode> nodes, OpPointNode current)
	{
		int i = nodes.IndexOf(current);
		return nodes[(i <= 0 ? nodes.Count : i) - 1];
	}

	void OnDestroy()
	{
		if (Main.reader != null)
		{
			Main.reader.opPointNodes.Remove(this);
		}
	}
}
