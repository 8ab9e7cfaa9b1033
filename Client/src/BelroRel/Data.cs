/*
 * Serializable record pairing a numeric id with a name.
 */
using System;

namespace BelroRel
{
    [Serializable]
    public class Data
    {
        public int id;
        public string name;
    }
}
