/*
 * Holds the library's process-wide settings in static fields: the connection string, the database
 * type derived from it, the message level, the isolation level and whether only changes are saved.
 * InizializzaDLL sets them all in one call. The StringaDiConnessione setter keeps the database
 * type in step with the string. A static list gathers error texts built by the Errore overloads in
 * the same format cErrori uses, and StringaErrori returns them as a numbered list. cErrori reads
 * TipoMessaggi here when it has no object of its own.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using AlleMex.ObjectDBAccess;
using System.Reflection;
using System.Data;

namespace AlleMex.ObjectDBAccess
{
    public class cSetup
    {
        /// <summary>
        /// Private, so instances are created only inside this class, lazily, by the connection
        /// string accessors and InizializzaDLL.
        /// </summary>
        private cSetup()
        {
        }

        /// <summary>
        /// Instance method over the static list, so it clears errors shared by the whole process.
        /// </summary>
        internal void ClearErrori()
        {
            Errori.Clear();
        }

        internal static void AddErrore(string Errore)
        {
            if (!string.IsNullOrEmpty(Errore))
            {
                Errori.Add(Errore);
            }
        }

        /// <summary>
        /// Shared by every caller in the process; entries build up until ClearErrori runs.
        /// </summary>
        private static List<string> Errori { get; set; } = new List<string>();
        internal static string StringaErrori
        {
            get
            {
                string strRitorno = "";
                // Numbers entries from 1 and separates them with newlines, so "x" and "y" give
                // "1.x\n2.y". No entries gives an empty string.
                int i = 0;
                foreach (string strE in Errori)
                {
                    if (i != 0)
                    {
                        strRitorno += "\n";
                    }

                    strRitorno += (++i).ToString() + "." + strE;
                }

                return strRitorno;
            }
        }

        internal static bool SalvaSoloModifiche = true;

        private static string _StringaDiConnessione = "";
        private static eTipoMessaggi _TipoMessaggi = eTipoMessaggi.Nessuno;

        private static cTipoDatabase.eTipoDatabase _TipoDatabase = cTipoDatabase.eTipoDatabase.Nessuno;
        /// <summary>
        /// Starts as Unspecified, but InizializzaDLL overwrites it, with null when no isolation
        /// level is passed.
        /// </summary>
        internal static IsolationLevel? _IsolationLevel = IsolationLevel.Unspecified;
        internal static void Errore(DBObject Oggetto, int CodiceErrore, string Messaggio, eTipoMessaggi Tipo = eTipoMessaggi.Critici)
        {
            // Drops errors whose severity value is above the object's level. A null object skips
            // the filter.
            if (Oggetto != null && Tipo > Oggetto.TipoMessaggi)
            {
                return;
            }

            string strMessaggio = "ERRORE (" + StringEnum.GetStringValue(Tipo) + ") in:";

            Assembly A = null;

            try
            {
                // Frame 1 is the caller of Errore; any failure just leaves out the Assembly line.
                var TipoChiamante = new System.Diagnostics.StackFrame(1).GetMethod().DeclaringType;
                A = Assembly.GetAssembly(TipoChiamante);
            }
            catch
            {
                A = null;
            }

            if (A != null)
            {
                strMessaggio += "\n\nAssembly: " + A.ManifestModule;
            }

            if (Oggetto != null)
            {
                // Uses ToString here, not the class-name lookup that cErrori applies.
                strMessaggio += "\n\nOggetto: " + Oggetto.ToString();
            }

            strMessaggio += ";\n\nCodice: " + CodiceErrore.ToString() + ";\n\nMessaggio: " + Messaggio;

            Errori.Add(strMessaggio);
        }

        /// <summary>
        /// Takes the object as a ready-made label and has no severity filter, so every call is
        /// recorded.
        /// </summary>
        internal static void Errore(string Oggetto, int CodiceErrore, string Messaggio, eTipoMessaggi Tipo = eTipoMessaggi.Critici)
        {
            string strMessaggio = "ERRORE (" + StringEnum.GetStringValue(Tipo) + ") in:";

            Assembly A = null;

            try
            {
                var TipoChiamante = new System.Diagnostics.StackFrame(1).GetMethod().DeclaringType;
                A = Assembly.GetAssembly(TipoChiamante);
            }
            catch
            {
                A = null;
            }

            if (A != null)
            {
                strMessaggio += "\n\nAssembly: " + A.ManifestModule;
            }

            if (Oggetto != null)
            {
                strMessaggio += "\n\nOggetto: " + Oggetto;
            }

            strMessaggio += ";\n\nCodice: " + CodiceErrore.ToString() + ";\n\nMessaggio: " + Messaggio;

            Errori.Add(strMessaggio);
        }

        public static string StringaDiConnessione
        {
            get
            {
                if (_instance == null) _instance = new cSetup();
                return _StringaDiConnessione;
            }
            set
            {
                if (_instance == null) _instance = new cSetup();
                _StringaDiConnessione = value;
                // Recomputing here keeps TipoDatabase in step whenever the connection string
                // changes through the property.
                _TipoDatabase = cTipoDatabase.CalcolaTipoDataBase(_StringaDiConnessione);
            }
        }

        public static eTipoMessaggi TipoMessaggi
        {
            get
            {
                return _TipoMessaggi;
            }
            set
            {
                _TipoMessaggi = value;
            }
        }

        internal static cTipoDatabase.eTipoDatabase TipoDatabase
        {
            get
            {
                return _TipoDatabase;
            }
            set
            {
                // Setting this directly can leave it out of step with the connection string until
                // the string is set again.
                _TipoDatabase = value;
            }
        }

        private static cSetup _instance = null;
        public static void InizializzaDLL(string StringaDiConnessione, eTipoMessaggi TipoMessaggi, bool SalvaSoloModifiche = true, IsolationLevel? isolationLevel = null)
        {
            if (_instance == null) _instance = new cSetup();

            _StringaDiConnessione = StringaDiConnessione;
            _TipoDatabase = cTipoDatabase.CalcolaTipoDataBase(_StringaDiConnessione);
            _TipoMessaggi = TipoMessaggi;
            _IsolationLevel = isolationLevel;
            cSetup.SalvaSoloModifiche = SalvaSoloModifiche;
        }
    }
}
