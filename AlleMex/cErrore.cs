/*
 * Reports an error to the user. Each overload joins a location, either an error code or a function
 * name, and the exception message into one text separated by carriage returns. It shows that text
 * in a modal error box, copies it to the clipboard and returns it. cTrace.Trace ignores its
 * arguments and returns an empty string.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace AlleMex
{
	/// <summary>
	/// Summary description for cErrore.
	/// </summary>
	internal static class cErrore
	{
		internal static string Errore(object Oggetto, int CodiceErrore, Exception e)
		{

			// Oggetto is joined through its ToString, so a call like Errore("cGlobaleBase",1,e)
			// yields "Errore in cGlobaleBase\rCodice: 1\rMessaggio: " followed by e.Message.
			string MsgFinale = "Errore in " + Oggetto + "\r" + "Codice: " + CodiceErrore + "\r" + "Messaggio: " + e.Message;
			
			System.Windows.Forms.MessageBox.Show(MsgFinale,"ERRORE",MessageBoxButtons.OK, MessageBoxIcon.Error);
			// The clipboard copy runs only after the box is closed, since Show blocks until OK is
			// pressed.
			Clipboard.SetText(MsgFinale);

			return MsgFinale;
		}
		
		internal static string Errore(string sOggetto, int CodiceErrore, Exception e)
		{

			string MsgFinale = "Errore in " + sOggetto + "\r" + "Codice: " + CodiceErrore + "\r" + "Messaggio: " + e.Message;
			
			System.Windows.Forms.MessageBox.Show(MsgFinale,"ERRORE",MessageBoxButtons.OK, MessageBoxIcon.Error);
			Clipboard.SetText(MsgFinale);

			return MsgFinale;
		}
		
		internal static string Errore(object Oggetto, string Funzione, Exception e)
		{

			string MsgFinale = "Errore in " + Oggetto + "\r" + "Funzione: " + Funzione + "\r" + "Messaggio: " + e.Message;
			
			System.Windows.Forms.MessageBox.Show(MsgFinale,"ERRORE",MessageBoxButtons.OK, MessageBoxIcon.Error);
			Clipboard.SetText(MsgFinale);

			return MsgFinale;
		}
	}
	/// <summary>
	/// Summary description for cTrace.
	/// </summary>
	internal static class cTrace
	{
		internal static string Trace(object Oggetto, string Informativa)
		{
			return "";
		}
	}
}
