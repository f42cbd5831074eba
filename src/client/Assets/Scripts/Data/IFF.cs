/*
 * Keeps a shared registry of teams, and for each team its own lists of allies and enemies. Each
 * new instance registers itself in the static teams dictionary under the current count, which
 * becomes its id. SetBelligerance moves another team between the two lists, and IsEnemy and
 * IsAllied read them back. Relations are one-sided unless set as mutual.
 */
using System.Collections.Generic;

public class IFF
{
    public string title;
    public string demonym;
    public string shortName;
    public int id;
    public string info;
    public TeamType teamType;
    List<IFF> _friends;
    List<IFF> _foes;
    static Dictionary<int, IFF> _teams;
    /// <summary>
    /// Built on first access, so callers never see a null list.
    /// </summary>
    List<IFF> friends
    {
        get
        {
            if (_friends == null)
            {
                _friends = new List<IFF>();
            }
            return _friends;
        }
    }
    List<IFF> foes
    {
        get
        {
            if (_foes == null)
            {
                _foes = new List<IFF>();
            }
            return _foes;
        }
    }
    /// <summary>
    /// Allied and Enemy each add other to one list without duplicates and remove it from the other,
    /// so through this method a team is never both. Neutral removes it from both lists. With mutual
    /// set, the same call is made on other with mutual false, which ends the recursion after one
    /// step. A null other does nothing.
    /// </summary>
    public void SetBelligerance(IFF other, Belligerance ff, bool mutual = false)
    {
        if (other != null)
        {
            switch (ff)
            {
                case Belligerance.Allied:
                    if (!friends.Contains(other))
                    {
                        friends.Add(other);
                    }
                    foes.Remove(other);
                    break;
                case Belligerance.Enemy:
                    if (!foes.Contains(other))
                    {
                        foes.Add(other);
                    }
                    friends.Remove(other);
                    break;
                case Belligerance.Neutral:
                    foes.Remove(other);
                    friends.Remove(other);
                    break;
            }
            if (mutual)
            {
                other.SetBelligerance(this, ff, false);
            }
        }
    }
    public bool IsEnemy(IFF other)
    {
        if (other != null)
        {
            foreach (IFF iFF in foes)
            {
                if (other == iFF)
                {
                    return true;
                }
            }
            return false;
        }
        return false;
    }
    public bool IsAllied(IFF other)
    {
        if (other != null)
        {
            // A team always counts as allied with itself, while IsEnemy has no such case.
            if (other == this)
            {
                return true;
            }
            foreach (IFF iFF in friends)
            {
                if (other == iFF)
                {
                    return true;
                }
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Returns the key of the first registered team whose shortName equals v, or -1 when none
    /// matches.
    /// </summary>
    internal static int GetTeam(string v)
    {
        foreach (KeyValuePair<int, IFF> team in teams)
        {
            IFF value = team.Value;
            if (value.shortName == v)
            {
                return team.Key;
            }
        }
        return -1;
    }

    public enum Belligerance
    { Neutral, Allied, Enemy }
    public enum TeamType
    { InnerSphere, Clan, Mercenary, Pirate }

    public static Dictionary<int, IFF> teams
    {
        get
        {
            if (_teams == null)
            {
                _teams = new Dictionary<int, IFF>();
            }
            return _teams;
        }
    }

    public IFF(string teamName, string houseDemonym, string houseShortName, TeamType tType)
    {
        title = teamName;
        teamType = tType;
        // The id is read before the Add, so teams built in sequence get ids 0, 1, 2, and each id
        // equals its dictionary key.
        id = teams.Count;
        teams.Add(teams.Count, this);
        demonym = houseDemonym;
        shortName = houseShortName;
    }
}
