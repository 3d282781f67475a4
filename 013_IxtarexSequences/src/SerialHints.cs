/*
 * Pairs a settable id with a Volatile flag that only this class can change.
 */
using System;

namespace Ixtarex.Sequences
{
    public class SerialHints
    {
        public SerialHints(String id)
        {
            Id = id;
            Volatile = false;
        }

        public String Id { get; set; }
        public bool Volatile { get; private set; }
    }
}
