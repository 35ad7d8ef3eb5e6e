/*
 * Looks up a German help sentence by a numeric id and passes it to listeners of a static event
 * whenever a control is hovered. global_MouseHover has the EventHandler signature; it reads the
 * hovered control's Tag, resolves it through GetInfoText and raises SetInfoTxt with the result.
 * Because the event is static, every subscriber receives the text from any control using this
 * handler.
 */
using System;
namespace JalviRia.options
{
	/// <summary>
	/// Eventliste für den Infotext
	/// </summary>
	class InfoText
	{
		internal static string GetInfoText(int id)
		{
			// Ids 1 through 12 each return fixed text; any other id, including 0 or negatives,
			// falls through to the empty string below.
			switch (id)
			{
				case 1:
					return "Hier können Sie bestimmen was protokolliert werden soll.";
				case 2:
					return "Dieses Verzeichnis ist für die ausgehenden Dateien.\r\n"
						+ "Sollte der Order nicht vorhanden sein, wird dieser automatisch beim Speichern angelegt.";
				case 3:
					return "Dieses Verzeichnis ist für die eingehenden Dateien.\r\n"
						+ "Sollte der Order nicht vorhanden sein, wird dieser automatisch beim Speichern angelegt.";
				case 4:
					return "In diesem Verzeichnis werden die Protokolldateien gespeichert.\r\n"
						+ "Sollte der Order nicht vorhanden sein, wird dieser automatisch beim Speichern angelegt.";
				case 5:
					return "Hier kann das Protokoll ein oder ausgeschaltet werden.";
				case 6:
					return "Hier haben Sie die Möglichkeit ein Passwort für die Administration festzulegen.\r\n";
				case 7:
					return "Bitte wiederholen Sie hier das Passwort.\r\n(Den Status erkennen Sie an den Grafiken hinter den Textfeldern)";
				case 8:
					return "Hier stellen Sie ein, wie lange das Protokoll gespeichert werden soll.";
				case 9:
					return "Bitte geben Sie hier den Schlüssel ein. Nach der Eingabe wird der Schlüssel Online überprüft, damit die Konfiguration gespeichert werden kann.";
				case 10:
					return "Bitte geben Sie hier durch klick auf ... den Speicherort der client.login an. " +
						    "Nach der Eingabe muss die Schlüsseldatei Online überprüft werden, damit die Konfiguration gespeichert werden kann.";
				case 11:
					return "Hier können Sie einstellen in welchem Intervall neue Dateien verschickt werden sollen.";
				case 12:
					return "Hier können Sie bestimmen wie alt eine Datei sein muss, bevor diese verschickt wird.";
			}
			return "";
		}

		public delegate void _SetInfoTxt(string txt);
		/// <summary>
		/// Handlers stay registered for the lifetime of the process unless they are removed
		/// explicitly.
		/// </summary>
		public static event _SetInfoTxt SetInfoTxt;

		internal static void global_MouseHover(object sender, EventArgs e) 
		{
			// With no subscribers the lookup is skipped entirely.
			if (SetInfoTxt != null)
			{
				// This stays empty when the sender is null, is not a Control, or has an unusable
				// Tag, so listeners still receive an empty string.
				string txt = "";
				if (sender != null)
				{
					System.Windows.Forms.Control ctrl = sender as System.Windows.Forms.Control;
					if (ctrl != null) 
					{
						// The check requires an exact boxed int, so Tag = 3 yields the
						// inbound-folder text, while a Tag of "3" or 3L yields the empty string.
						if (ctrl.Tag != null && ctrl.Tag.GetType() == typeof(int)){
							txt = GetInfoText( (int) ctrl.Tag);
						}
					}
				}
				SetInfoTxt(txt);
			}
		}
	}
}
