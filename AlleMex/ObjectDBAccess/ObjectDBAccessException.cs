/*
 * Declares two serializable exceptions that have only parameterless constructors, so they carry no
 * message; the second is internal to its assembly.
 */
using System;

namespace AlleMex.ObjectDBAccess
{
    [Serializable]
    public class ConnessioneNonValidaException : Exception
    {
        public ConnessioneNonValidaException()
        {
        }
    }

    [Serializable]
    class ConflittoEqualIDException : Exception
    {
        public ConflittoEqualIDException()
        {
        }
    }
}
