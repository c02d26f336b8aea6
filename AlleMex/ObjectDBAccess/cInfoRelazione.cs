/*
 * Holds a RelazioneAttribute together with an optional FieldInfo; the field stays null when the
 * constructor is given only the attribute.
 */
using System.Data.SqlServerCe;
using System.Reflection;

namespace AlleMex.ObjectDBAccess
{
    class cInfoRelazione
    {
        internal RelazioneAttribute Relazione;
        internal FieldInfo InfoAttributo;

        internal cInfoRelazione(RelazioneAttribute relazione, FieldInfo FI = null)
        {
            Relazione = relazione;
            InfoAttributo = FI;
        }
    }
}
