using System.Windows.Forms;
namespace AlleMex.ObjectDBAccess
{
    internal enum eTipoFieldInfo
    {
        Campi,
        Relazioni,
        ALL_CUSTOM,
        ALL
    }

    internal enum eTipoDato
    {
        TD_Valore,//Rappresenta che il dato da mettere nella relazione 
        //sarà il valore puntato direttamente alla stringa indicata nel secondo 
        //campo delle proprietà (stringa ,  puntatore).Esempio : DoveCercare = "NomeCampo";
        TD_Campo,//Rappresenta che il dato da mettere nella guery sarà il valore del campo puntato
        // dal secondo campo (CamPoEsempio,Puntatore). Esempio : DoveCercare = prova.NomeCampo;
        TD_Attributo,//Rappresenta che il dato da mettere nella query sarà il valore dell'attributo del campo puntato.
        //Dall'obbligo del secondo campo(CampoEsempio, puntatore).Esempio : DoveCercare = prova.Id;
        Nessuno
    }
    /// <summary>
    /// Indica il tipo di relazione
    /// </summary>
    public enum eTipoRelazione
    {
        TR_Nessuna = 0,
        TR_1_1 = 1,
        TR_1_N = 2,
        TR_N_1 = 4,
        TR_N_M = 8,
        TR_Children = TR_1_1 | TR_1_N | TR_N_M,
        TR_All = 31
    }
    /// <summary>
    /// Indica la tipologia di messaggi richiesta da/agli oggetti. Utile usarlo con DBObject_Utils.Scrivi(enum, messaggio eccetera...)
    /// oppure per settare DBOBject.xxx.TipoRichiesta = Eneumerazione.xxx per aprire i messaggi per quella tipologia.
    /// </summary>
    public enum eTipoMessaggi
    {
        [StringValue("Nessuno")]
        Nessuno,
        [StringValue("Critici")]
        Critici,
        [StringValue("Debug")]
        Debug,
        [StringValue("Tutti")]
        Tutti,
        [StringValue("Richiesta")]
        Richiesta
    }
}
