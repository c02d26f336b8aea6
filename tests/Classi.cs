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
