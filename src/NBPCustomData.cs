using System;

// The payload of a Data packet (NetBenchPacket.data1): what it is, which of the sender's units, and its bytes.
// NetWrapper reads it back as [int dType][int subID][data...].
public class NBPCustomData
{
    public NetWrapper.DataType dType;
    public int subID;
    public byte[] data;

    public byte[] sequenced
    {
        get
        {
            int length = data != null ? data.Length : 0;
            byte[] result = new byte[8 + length];
            BitConverter.GetBytes((int)dType).CopyTo(result, 0);
            BitConverter.GetBytes(subID).CopyTo(result, 4);
            if (length > 0)
            {
                Array.Copy(data, 0, result, 8, length);
            }
            return result;
        }
    }
}
