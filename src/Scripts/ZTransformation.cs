using System;

// The transformation block of a ZObject3D; nothing reads its fields.
[Serializable]
public class ZTransformation
{
}
