/*
 * Declares the classes the tests store: each names its table with Tabella and the columns of its
 * fields with Campo, and Ordine and Reparto link them to the others through the relation
 * attributes. Articolo counts its saves in PostSalvataggio and Ordine keeps the target of its last
 * copy in PostCopia, so the tests can see these overrides run. Articolo's fields span string,
 * double, int, bool, DateTime and char.
 */
using System;
using System.Collections.Generic;
using AlleMex.ObjectDBAccess;

// The mapped classes of the test program: the library creates a table for each active one.

[Tabella("Articoli"), Classe("Articolo")]
public class Articolo : DBObject
{
    [Campo("Descrizione", SizeCampo = 100)]
    public string Descrizione = "";
    [Campo("Prezzo")]
    public double Prezzo;
    [Campo("Quantita")]
    public int Quantita;
    [Campo("Attivo")]
    public bool Attivo;
    [Campo("Data")]
    public DateTime Data = new DateTime(2024, 5, 1);
    [Campo("Classe")]
    public char Classe = 'A';
    [Campo("Marca")]
    public string Marca = "";

    /// <summary>
    /// Salvataggi carries no Campo attribute, unlike the fields above, and goes up by one each time
    /// PostSalvataggio runs.
    /// </summary>
    public int Salvataggi;
    public override bool PostSalvataggio()
    {
        Salvataggi++;
        return true;
    }
}

[Tabella("ArticoliSpeciali")]
public class ArticoloSpeciale : Articolo
{
    [Campo("Nota", SizeCampo = 50)]
    public string Nota = "";
}

[Tabella("Clienti")]
public class Cliente : DBObject
{
    [Campo("Nome", SizeCampo = 50)]
    public string Nome = "";
}

[Tabella("Indirizzi")]
public class Indirizzo : DBObject
{
    [Campo("Via", SizeCampo = 80)]
    public string Via = "";
}

[Tabella("RigheOrdine")]
public class RigaOrdine : DBObject
{
    [Campo("IdOrdine")]
    public int IdOrdine;
    [Campo("Descrizione", SizeCampo = 50)]
    public string Descrizione = "";
}

[Tabella("Etichette")]
public class Etichetta : DBObject
{
    [Campo("Nome", SizeCampo = 30)]
    public string Nome = "";
}

[Tabella("Promozioni")]
public class Promozione : DBObject
{
    [Campo("Nome", SizeCampo = 30)]
    public string Nome = "";
}

// The fields of an N-M link of its own, kept in the bridge row.
[Tabella("Promozioni"), Classe_Extra_RelazioneN_M]
public class PromozioneApplicata : Promozione
{
    [Campo("Sconto")]
    public double Sconto;
}

[Tabella("Ordini"), Classe("Ordine")]
public class Ordine : DBObject
{
    [Campo("Numero")]
    public int Numero;
    [NoCopyField, Campo("Nota", SizeCampo = 50)]
    public string Nota = "";
    [RelazioneN_1("Cliente", "IdCliente")]
    public Cliente Cliente;
    [Relazione1_1("Spedizione", "IdIndirizzo")]
    public Indirizzo Spedizione;
    /// <summary>
    /// The last argument, IdOrdine, matches the Campo name of RigaOrdine.IdOrdine.
    /// </summary>
    [Relazione1_N("Righe", typeof(RigaOrdine), "Descrizione", "IdOrdine")]
    public List<RigaOrdine> Righe = new List<RigaOrdine>();
    [RelazioneN_M("Etichette", typeof(Ordine), typeof(Etichetta), "Nome", "OrdiniEtichette")]
    public List<Etichetta> Etichette = new List<Etichetta>();
    /// <summary>
    /// Unlike Etichette, this N-M relation sets TipoOggettoExtra to PromozioneApplicata and fills a
    /// Dictionary keyed by string instead of a List.
    /// </summary>
    [RelazioneN_M("Promozioni", typeof(Ordine), typeof(Promozione), "Nome", "OrdiniPromozioni", TipoOggettoExtra = typeof(PromozioneApplicata))]
    public Dictionary<string, Promozione> Promozioni = new Dictionary<string, Promozione>();

    [NoCopyField]
    public DBObject CopiatoIn;
    public override bool PostCopia(DBObject Destinatario)
    {
        CopiatoIn = Destinatario;
        return true;
    }
}

// A department that refers to its head, with staff that refer back to the department.
[Tabella("Reparti")]
public class Reparto : DBObject
{
    [RelazioneN_1("Responsabile", "IdResponsabile")]
    public Cliente Responsabile;
    /// <summary>
    /// Addetti names IdReparto, the same column that Addetto's RelazioneN_1 to Reparto uses, so
    /// both sides of the relation name one column.
    /// </summary>
    [Relazione1_N("Addetti", typeof(Addetto), "Nome", "IdReparto")]
    public List<Addetto> Addetti = new List<Addetto>();
}

[Tabella("Addetti")]
public class Addetto : DBObject
{
    [Campo("Nome", SizeCampo = 30)]
    public string Nome = "";
    [RelazioneN_1("Reparto", "IdReparto")]
    public Reparto Reparto;
}
