/*
 * Keeps a reusable pool of empty GameObjects whose transforms serve as temporary helpers, stored
 * in Main.reader.tOperators. Get hands out the first entry not in use, or creates, marks and
 * appends a new one. Release clears the flag and detaches the object from any parent. ReleaseAll
 * frees every entry, and DeleteAll also destroys the objects and empties the list.
 */
using UnityEngine;

public class TransformOperator
{
    public GameObject tOperator;

    /// <summary>
    /// Set by Get and cleared by Release; Get only reuses entries where this is false.
    /// </summary>
    public bool inUse;

    /// <summary>
    /// Null when no GameObject is set or it has been destroyed.
    /// </summary>
    public Transform tr
    {
        get
        {
            if (tOperator != null)
            {
                return tOperator.transform;
            }

            return null;
        }
    }

    public static TransformOperator Get()
    {
        TransformOperator op = null;

        // Without Main.reader there is no pool, so Get returns null.
        if (Main.reader != null)
        {
            TransformOperator nextOp = null;

            foreach (TransformOperator t in Main.reader.tOperators)
            {
                if (nextOp == null)
                {
                    if (!t.inUse)
                    {
                        nextOp = t;
                        break;
                    }
                }
            }

            if (nextOp == null)
            {
                op = new TransformOperator();

                op.tOperator = new GameObject();
                op.tOperator.name = "W Transform Operator";
                op.inUse = true;

                // Keeps pooled objects alive across scene loads.
                GameObject.DontDestroyOnLoad(op.tOperator);
                Main.reader.tOperators.AddLast(op); 
            }
            else
            {
                op = nextOp;
                op.inUse = true;
            }
        }

        bool chainGet = false;

        if (op != null)
        {
            // Unity reports a destroyed object as null, so the stale entry is dropped and Get
            // retried; each retry shrinks the list, and a newly created entry has a live object.
            if (op.tOperator == null)
            {
                Main.reader.tOperators.Remove(op);
                op = Get();
                chainGet = true;
            }          
        }

        // The recursive call has already reset the scale.
        if (!chainGet)
        {
            if (op != null)
            {
                op.tOperator.transform.localScale = Vector3.one;
            }
        }

        return op;
    }

    public void Release()
    {
        // Calling Release twice does nothing.
        if (inUse)
        {
            inUse = false;
            // Detaching leaves the object at the scene root, so it is not destroyed along with a
            // former parent.
            if (tOperator != null)
                tOperator.transform.SetParent(null);
        }
    }

    public static void ReleaseAll()
    {
        if (Main.reader != null)
        {
            if (Main.reader.tOperators != null)
            {
                foreach (TransformOperator t in Main.reader.tOperators)
                    t.Release();
            }
        }
    }

    public static void DeleteAll()
    {
        // Objects are detached before being destroyed, and the cleared list makes Get create fresh
        // entries.
        ReleaseAll();
        if (Main.reader != null)
        {
            if (Main.reader.tOperators != null)
            {
                foreach (TransformOperator t in Main.reader.tOperators)
                    GameObject.DestroyImmediate(t.tOperator);
                Main.reader.tOperators.Clear();
            }
        }


    }

}
