using System;

// An entry of ZRoot.meshes; the meshes themselves are built from Mech3DotNet's data (meshesDotNet_*).
[Serializable]
public class ZMesh
{
}
