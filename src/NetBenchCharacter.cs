// Ties a unit to the NetBench client that drives it (the online player, or the client running a networked AI).
public class NetBenchCharacter
{
    public UnitEntity owner;
    public NetBenchClient myClientData;

    public void Clear()
    {
        owner = null;
        myClientData = null;
    }
}
