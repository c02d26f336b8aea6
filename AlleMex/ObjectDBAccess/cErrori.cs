/*
 * Collects error texts for one DBObject, or for none, and shows them in a message box when the
 * message level allows it. Errore builds a multi-line text from the severity, the calling method's
 * assembly, the object's class name, a code and a message, then passes it to AddErrore. AddErrore
 * stores the text and any exception code. StringaErrori joins the stored texts into a numbered
 * list, and VisualizzaErrori displays that list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

namespace AlleMex.ObjectDBAccess
{
    internal class cErrori
    {
        /// <summary>
        /// Set by the constructor. Its TipoMessaggi level controls display in VisualizzaErrori and
        /// filtering in the first Errore overload; when null, the global cSetup level is used.
        /// </summary>
        private DBObject Oggetto;

        private List<string> Errori { get; set; } = new List<string>();
        private List<int> CodiciEccezione = new List<int>();
        internal cErrori(DBObject Oggetto = null)
        {
            this.Oggetto = Oggetto;
        }
        internal void Clear()
        {
            Errori.Clear();
        }

        internal void VisualizzaErrori()
        {
            // Uses the global level when no object was given; otherwise the object's own level
            // wins.
            eTipoMessaggi TipoMessaggi = cSetup.TipoMessaggi;
            if (Oggetto != null)
            {
                TipoMessaggi = Oggetto.TipoMessaggi;
            }

            if (!string.IsNullOrEmpty(StringaErrori))
            {
                // Only Debug and Tutti show a box; at any other level the errors stay stored but
                // silent.
                if (TipoMessaggi == eTipoMessaggi.Debug || TipoMessaggi == eTipoMessaggi.Tutti)
                {
                    MessageBox.Show(StringaErrori);
                }               
            }
        }

        internal void AddErrore(string Errore, int? CodiceEccezione = null)
        {
            // Null or empty texts are dropped, but an exception code passed with them is still
            // recorded.
            if (!string.IsNullOrEmpty(Errore))
            {                
                Errori.Add(Errore);
            }

            if (CodiceEccezione != null) CodiciEccezione.Add(CodiceEccezione.Value);
        }
    
        internal string StringaErrori
        {
            get
            {
                string strRitorno = "";
                int i = 0;
                // Stored "a" and "b" give "1.a\n2.b". An empty list gives an empty string, which
                // VisualizzaErrori treats as nothing to show.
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

        private static string GetNomeClasse(Object Oggetto)
        {
            // Falls back to the object's ToString when DBObject_Utils returns a null or empty
            // name.
            string strRitorno =DBObject_Utils.GetNomeClasse(Oggetto.GetType());
            
            if (string.IsNullOrEmpty(strRitorno))
            {
                strRitorno=Oggetto.ToString();
            }

            return strRitorno;
        }

        internal void Errore(int CodiceErrore, string Messaggio, eTipoMessaggi Tipo = eTipoMessaggi.Critici, int? CodiceEccezione = null)
        {
            // Skips messages whose severity value is above the object's configured level. With no
            // object, every message is kept.
            if (Oggetto!=null && Tipo> Oggetto.TipoMessaggi)
            {
                return;
            }
            
            string strMessaggio = "ERRORE (" + StringEnum.GetStringValue(Tipo) + ") in:";

            Assembly A = null;

            try
            {
                // Frame 1 is the method that called Errore. If the stack walk or reflection
                // throws, the Assembly line is left out.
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
                strMessaggio += "\n\nOggetto: " + GetNomeClasse(Oggetto);
            }

            strMessaggio += ";\n\nCodice: " + CodiceErrore.ToString() + ";\n\nMessaggio: " + Messaggio;

            AddErrore(strMessaggio, CodiceEccezione);
        }

        /// <summary>
        /// Works like the other overload, but filters and names by the object passed in, not the
        /// one given to the constructor.
        /// </summary>
        internal void Errore(DBObject Oggetto, int CodiceErrore, string Messaggio, eTipoMessaggi Tipo = eTipoMessaggi.Critici, int? CodiceEccezione = null)
        {
            if (Oggetto != null && Tipo > Oggetto.TipoMessaggi)
            {
                return;
            }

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
                strMessaggio += "\n\nOggetto: " + GetNomeClasse(Oggetto);
            }

            strMessaggio += ";\n\nCodice: " + CodiceErrore.ToString() + ";\n\nMessaggio: " + Messaggio;

            AddErrore(strMessaggio, CodiceEccezione);
        }
    }
}
