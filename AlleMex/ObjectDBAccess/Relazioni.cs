/*
 * Defines field attributes that describe relations between DBObject types; each stores a relation
 * name and a list of link descriptors (cCollegamento) built from a source data kind, a source and
 * a destination field, and reports its kind through GetTipo. The 1:1 and N:1 variants link a named
 * source field to "Id", while the 1:N variant links "Id" to a given field on a destination type.
 * The N:M variant also keeps source and destination types and a bridge table name, and
 * InizializzataRelazione builds that table with two integer key columns, each named "Id" plus a
 * type's table name, and columns for an optional extra type's Campo fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
namespace AlleMex.ObjectDBAccess
{
    public abstract class RelazioneAttribute : Attribute
    {
        internal List<cCollegamento> ListaCollegamenti = null;
        internal string NomeRelazione = null;

        /// <summary>
        /// Internal constructor on an abstract class, so only subclasses in this assembly can
        /// exist; the list always starts with exactly one link.
        /// </summary>
        internal RelazioneAttribute(string Nome, eTipoDato TipoDatoSorgente, object Sorgente, string CampoDestinazione)
        {
            this.NomeRelazione = Nome;
            ListaCollegamenti = new List<cCollegamento>();
            cCollegamento Collegamento = new cCollegamento(TipoDatoSorgente, Sorgente, CampoDestinazione);
            ListaCollegamenti.Add(Collegamento);
        }
        /// <summary>
        /// Each subclass returns a single flag; TR_1_1, TR_1_N and TR_N_M fall inside the
        /// TR_Children mask, TR_N_1 does not.
        /// </summary>
        internal abstract eTipoRelazione GetTipo();
    }
    // UNO PER 1
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)] 
    public class Relazione1_1Attribute : RelazioneAttribute
    {
        /// <summary>
        /// CampoSorgente "X" yields the link (TD_Campo, "X", "Id").
        /// </summary>
        public Relazione1_1Attribute(string Nome, string CampoSorgente) : base(Nome, eTipoDato.TD_Campo, CampoSorgente, "Id")
        {

        }

        internal override eTipoRelazione GetTipo()
        {
            return eTipoRelazione.TR_1_1;
        }
    }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class RelazioneN_1Attribute : RelazioneAttribute
    {
        /// <summary>
        /// Same link shape as the 1:1 attribute, so only GetTipo tells the two apart.
        /// </summary>
        public RelazioneN_1Attribute(string Nome, string CampoSorgente) : base(Nome, eTipoDato.TD_Campo, CampoSorgente, "Id")
        {

        }

        internal override eTipoRelazione GetTipo()
        {
            return eTipoRelazione.TR_N_1;
        }
    }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class Relazione1_NAttribute : RelazioneAttribute
    {
        /// <summary>
        /// Key field name on the destination type, kept outside the link list.
        /// </summary>
        internal string CampoChiave = null;
        internal Type TipoDestinazione = null;
        /// <summary>
        /// The source side is fixed to "Id" and paired with CampoDestinazione.
        /// </summary>
        public Relazione1_NAttribute(string Nome, Type TipoDestinazione, string CampoChiaveDestinazione, string CampoDestinazione) : base(Nome, eTipoDato.TD_Campo, "Id", CampoDestinazione)
        {
            CampoChiave = CampoChiaveDestinazione;
            this.TipoDestinazione = TipoDestinazione;
        }
        internal override eTipoRelazione GetTipo()
        {
            return eTipoRelazione.TR_1_N;
        }
    }
    // Relazione da X a Y tramite Tabella di Relazione
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class RelazioneN_MAttribute : RelazioneAttribute
    {
        internal string CampoChiave = null;
        /// <summary>
        /// Set only after every setup step succeeds, and never reset.
        /// </summary>
        bool Inizializzata = false;
        internal Type TipoSorgente = null;
        internal Type TipoDestinazione = null;
        internal Type _TipoOggettoExtra = null;
        //Se esiste un tipo di Relazione, che viene valorizzato automaticamente negli oggetti figli
        //Tramite l'uso da parte dello sviluppatore di una proprietà a questa ddedicata
        public Type TipoOggettoExtra
        {
            get
            {
                return _TipoOggettoExtra; 
            }
            set
            {
                _TipoOggettoExtra = value;
            }
        }
        /// <summary>
        /// Name of the bridge table created by InizializzataRelazione.
        /// </summary>
        internal string Tabella_Relazione = "";
        /// <summary>
        /// The link is "Id" to "Id"; the real bridge column names come from GetCampoSorgente and
        /// GetCampoDestinazione.
        /// </summary>
        public RelazioneN_MAttribute(string Nome, Type tipoSorgente, Type tipoDestinazione, string CampoChiaveDestinazione, string TabellaPonte) : base(Nome, eTipoDato.TD_Campo, "Id", "Id")
        {
            CampoChiave = CampoChiaveDestinazione;
            TipoDestinazione = tipoDestinazione;
            TipoSorgente = tipoSorgente;
            Tabella_Relazione = TabellaPonte;
        }

        internal override eTipoRelazione GetTipo()
        {
            return eTipoRelazione.TR_N_M;
        }
        /// <summary>
        /// Steps run in order: table, source column, destination column, extra columns; any false
        /// result or exception returns false before Inizializzata is set, so the next call starts
        /// over.
        /// </summary>
        internal bool InizializzataRelazione(string StringaDiConnessione, Type TipoOggetto)
        {
            try
            {
                if (Inizializzata == true)
                    return true;
                // A source type with table "Ordini" gives column "IdOrdini"; a failing lookup
                // gives null.
                string CampoSorgente = GetCampoSorgente();
                string CampoDestinazione = GetCampoDestinazione();
                if (DBObject_Utils.EsisteTabella(StringaDiConnessione,  Tabella_Relazione) == false)
                {//CREA LA TABELLA
                    if (DBObject_Utils.CreaTabella(StringaDiConnessione, Tabella_Relazione) == false)
                        return false;
                }
                // Both key columns are int with size 0; the last argument sits where extra columns
                // pass NotNull.
                cColonna ColonnaCampoSorgente = new cColonna(CampoSorgente, typeof(int), 0, true);
                if (DBObject_Utils.CreaAggiornaColonnaInTabella(StringaDiConnessione, Tabella_Relazione, ColonnaCampoSorgente) == false)
                    return false;

                cColonna ColonnaDestinazione = new cColonna(CampoDestinazione, typeof(int), 0, true);
                if (DBObject_Utils.CreaAggiornaColonnaInTabella(StringaDiConnessione, Tabella_Relazione, ColonnaDestinazione) == false)
                    return false;

                // Without an extra type this returns true but leaves Inizializzata false, so every
                // call repeats the table and column checks.
                if (TipoOggettoExtra == null)
                    return true;

                //Se ho una mappa di attributi extra, creo i campi necessari
                IList<FieldInfo> Campi = DBObject_Utils.GetCampiRelazioni(TipoOggettoExtra, eTipoFieldInfo.Campi);
                foreach (FieldInfo FieldInfo in Campi)
                {
                    // Fields not valid for the extra type produce no column.
                    if (DBObject.IsValidoAttributo(FieldInfo, _TipoOggettoExtra) == false)
                        continue;
                    // Only fields carrying CampoAttribute become columns, using its name, size and
                    // NotNull with the field's own type.
                    if (DBObject.ContieneTipo(FieldInfo.GetCustomAttributes(false), typeof(CampoAttribute)) is CampoAttribute Attributo)
                    {
                        cColonna Colonna = new cColonna(Attributo.NomeCampo, FieldInfo.FieldType,Attributo.SizeCampo, Attributo.NotNull);
                        // Extra columns use AggiungeColonnaInTabella, not the create-or-update
                        // call used for the keys.
                        if (DBObject_Utils.AggiungeColonnaInTabella(StringaDiConnessione, Tabella_Relazione, Colonna) == false)
                            return false;
                    }
                }
                Inizializzata = true;
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Uses TipoSorgente; any exception from the table-name lookup turns into null.
        /// </summary>
        internal string GetCampoSorgente()
        {
            try
            {
                string NomeTabella = DBObject_Utils.GetNomeTabella(TipoSorgente);
                return "Id" + NomeTabella;

            }
            catch(Exception)
            {
                return null;
            }
        }
        internal static string GetCampoSorgente(Type Tipo)
        {
            try
            {
                string NomeTabella = DBObject_Utils.GetNomeTabella(Tipo);
                return "Id" + NomeTabella;
            }
            catch (Exception)
            {
                return null;
                
            }
        }
        /// <summary>
        /// Same "Id" plus table-name rule as the source version, so both sides follow one naming
        /// scheme.
        /// </summary>
        internal static string GetCampoDestinazione(Type Tipo)
        {
            try
            {
                string NomeTabella = DBObject_Utils.GetNomeTabella(Tipo);
                return "Id" + NomeTabella;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Delegates to the static form with TipoDestinazione, but without its own try block.
        /// </summary>
        internal string GetCampoDestinazione()
        {
            return GetCampoDestinazione(TipoDestinazione);
        }
    }
}
