/*
 * Lets Unity's Vector3 and Quaternion values pass through the Mech3DotNet.Exchange serializer as
 * structs of named float fields. Unity calls SetupConverters before the first scene loads, and it
 * installs both converters as the default converter list. Each converter pairs a Serialize method
 * with a Deserialize method. Serialize writes a field count and then each named float component.
 * Deserialize collects components by name in any order and builds the value from them.
 */
using System;
using System.Collections.Generic;
using Mech3DotNet.Exchange;
using UnityEngine;

public static class UnityJsonConverters
{
    /// <summary>
    /// BeforeSceneLoad makes Unity run this before any scene's objects are loaded, so the
    /// converters are installed first.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void SetupConverters()
    {
        var converters = new List<TypeConverter>
        {
            TypeConverter.From(QuaternionConverter.Converter),
            TypeConverter.From(Vector3Converter.Converter)
        };
        // This assigns a new list, which replaces any default list set earlier instead of adding
        // to it.
        Options.DefaultConverters = converters;
        Debug.Log("Unity type converters set up");
    }
}

public static class Vector3Converter
{
    private struct Fields
    {
        public Field<float> x;
        public Field<float> y;
        public Field<float> z;
    }

    public static void Serialize(Vector3 v, Serializer s)
    {
        // The count 3 must match the three name/value pairs written below, so adding a component
        // means changing both.
        s.SerializeStruct(3);

        s.SerializeFieldName("x");
        s.SerializeF32(v.x);

        s.SerializeFieldName("y");
        s.SerializeF32(v.y);

        s.SerializeFieldName("z");
        s.SerializeF32(v.z);
    }

    public static Vector3 Deserialize(Deserializer d)
    {
        var fields = new Fields()
        {
            x = new Field<float>(),
            y = new Field<float>(),
            z = new Field<float>(),
        };

        // Names are handled one at a time, so x, y and z may arrive in any order. Any other name
        // stops reading with UnknownFieldException.
        foreach (string name in d.DeserializeStruct())
        {
            switch (name)
            {
                case "x":
                    fields.x.Value = d.DeserializeF32();
                    break;
                case "y":
                    fields.y.Value = d.DeserializeF32();
                    break;
                case "z":
                    fields.z.Value = d.DeserializeF32();
                    break;
                default:
                    throw new UnknownFieldException("Vector3", name);
            }
        }

        // Each component is unwrapped with the type and field name passed along, and the three
        // floats go to the constructor in x, y, z order.
        return new Vector3(
            fields.x.Unwrap("Vector3", "x"),
            fields.y.Unwrap("Vector3", "y"),
            fields.z.Unwrap("Vector3", "z")
        );
    }

    /// <summary>
    /// The cast gives the Serialize method group an explicit delegate type for the TypeConverter
    /// constructor.
    /// </summary>
    public static readonly TypeConverter<Vector3>
        Converter = new TypeConverter<Vector3>(Deserialize, (Action<Vector3, Serializer>)Serialize);
}

public static class QuaternionConverter
{
    private struct Fields
    {
        public Field<float> x;
        public Field<float> y;
        public Field<float> z;
        public Field<float> w;
    }

    public static void Serialize(Quaternion v, Serializer s)
    {
        // Four name/value pairs follow in x, y, z, w order, matching this declared count.
        s.SerializeStruct(4);

        s.SerializeFieldName("x");
        s.SerializeF32(v.x);

        s.SerializeFieldName("y");
        s.SerializeF32(v.y);

        s.SerializeFieldName("z");
        s.SerializeF32(v.z);

        s.SerializeFieldName("w");
        s.SerializeF32(v.w);
    }

    public static Quaternion Deserialize(Deserializer d)
    {
        var fields = new Fields()
        {
            x = new Field<float>(),
            y = new Field<float>(),
            z = new Field<float>(),
            w = new Field<float>(),
        };

        // This works like the Vector3 loop, with w added as a fourth accepted name.
        foreach (string name in d.DeserializeStruct())
        {
            switch (name)
            {
                case "x":
                    fields.x.Value = d.DeserializeF32();
                    break;
                case "y":
                    fields.y.Value = d.DeserializeF32();
                    break;
                case "z":
                    fields.z.Value = d.DeserializeF32();
                    break;
                case "w":
                    fields.w.Value = d.DeserializeF32();
                    break;
                default:
                    throw new UnknownFieldException("Quaternion", name);
            }
        }

        // w is passed last, matching the argument order of Unity's Quaternion(x, y, z, w)
        // constructor.
        return new Quaternion(
            fields.x.Unwrap("Quaternion", "x"),
            fields.y.Unwrap("Quaternion", "y"),
            fields.z.Unwrap("Quaternion", "z"),
            fields.w.Unwrap("Quaternion", "w")
        );
    }

    /// <summary>
    /// This is the same pairing as Vector3Converter.Converter, and SetupConverters wraps it with
    /// TypeConverter.From.
    /// </summary>
    public static readonly TypeConverter<Quaternion>
        Converter = new TypeConverter<Quaternion>(Deserialize, (Action<Quaternion, Serializer>)Serialize);
}
