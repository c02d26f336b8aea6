// The README's example: a program that keeps its own classes in a SQL Server Compact file.
using System;
using System.Collections.Generic;
using System.IO;
using AlleMex.ObjectDBAccess;

[Tabella("Persone")]
public class Persona : DBObject
{
    [Campo("Nome", SizeCampo = 50)]
    public string Nome = "";
    [Campo("Eta")]
    public int Eta;
}

// A level of its own: the Clienti row has the same Id as its Persone row.
[Tabella("Clienti")]
public class Cliente : Persona
{
    [Campo("Sconto")]
    public double Sconto;
}

public static class Program
{
    public static int Main(string[] args)
    {
        // The file goes in the temp folder and is deleted first, so each run starts with no
        // database; File.Delete raises nothing when the file is missing. The local named File
        // hides the System.IO.File class, which is why the next line names the class in full.
        string File = Path.Combine(Path.GetTempPath(), "esempio.sdf");
        System.IO.File.Delete(File);
        string Connessione = "Data Source=" + File;

        cSetup.InizializzaDLL(Connessione, eTipoMessaggi.Critici);
        Console.WriteLine("Database creato: " + DBObject_Utils.CreaAggiornaDatabase(Connessione, ""));
        Console.WriteLine("Database aggiornato: " + DBObject_Utils.IsAggiornatoDatabase(Connessione, ""));

        var Anna = new Persona { Nome = "Anna", Eta = 34 };
        var Bruno = new Cliente { Nome = "Bruno", Eta = 51, Sconto = 0.15 };
        Console.WriteLine("Salvata Anna: " + Anna.Salva() + ", Id " + Anna.Id);
        Console.WriteLine("Salvato Bruno: " + Bruno.Salva() + ", Id " + Bruno.Id);

        Anna.Eta = 35;
        // After a field is changed on its own, Modified is called with the object and that field's
        // name, and only then is Salva called again.
        Anna.Modified(Anna, "Eta");
        Console.WriteLine("Anna aggiornata: " + Anna.Salva());

        var Letto = new Cliente();
        // Letto starts empty and is filled from Bruno's Id, so Nome and Eta come from his Persone
        // row and Sconto from his Clienti row.
        Console.WriteLine("Caricato Id " + Bruno.Id + ": " + Letto.Carica(Bruno.Id) + " -> " + Letto.Nome + ", " + Letto.Eta + " anni, sconto " + Letto.Sconto);

        var Tutte = new List<Persona>();
        DBObject_Utils.LeggiTabella(Connessione, typeof(Persona), Tutte);
        Console.WriteLine("Persone: " + string.Join(", ", Tutte.ConvertAll(p => p.Nome + " (" + p.Eta + ")")));

        var Filtrate = new List<Persona>();
        // Of the two people saved, Anna is 35 and Bruno 51, so the filter Eta > 40 keeps only
        // Bruno.
        DBObject_Utils.LeggiTabella(Connessione, typeof(Persona), Filtrate, new[] { new cFilter("Eta", ">", 40) });
        Console.WriteLine("Persone con piu' di 40 anni: " + string.Join(", ", Filtrate.ConvertAll(p => p.Nome)));

        object[] Valori;
        DBObject_Utils.GetCampi(Connessione, "Persone", Anna.Id, new[] { "Nome", "Eta" }, out Valori);
        Console.WriteLine("GetCampi Id " + Anna.Id + ": " + Valori[0] + ", " + Valori[1]);
        // AggiornaCampi sets Eta to 36 directly in the Persone row whose Id is Anna's, without
        // going through the Anna object; the GetCampi that follows reads 36 back.
        DBObject_Utils.AggiornaCampi(Connessione, "Persone", new[] { "Eta" }, new object[] { 36 }, new[] { new cFilter("Id", "=", Anna.Id) });
        DBObject_Utils.GetCampi(Connessione, "Persone", Anna.Id, new[] { "Eta" }, out Valori);
        Console.WriteLine("Dopo AggiornaCampi: Eta " + Valori[0]);

        Console.WriteLine("Cancellata Anna: " + Anna.Cancella());
        var Rimaste = new List<Persona>();
        DBObject_Utils.LeggiTabella(Connessione, typeof(Persona), Rimaste);
        Console.WriteLine("Persone rimaste: " + Rimaste.Count);
        return 0;
    }
}
