/*
 * Turns entitlement data into strings and flags for the license tab in the settings, so the window
 * binds only to ready text. Product rows, the Academy expiry reminder and the device list are all
 * derived from one BerechtigungsDaten snapshot plus a caller-supplied current time. Every date
 * shown passes through Datum. All wording comes from Texts.Current, whose IsGerman flag also picks
 * the date format. A null snapshot gives empty or "missing" results instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SolsaRen.Licensing;
using Texts = SolsaRen.Core.Texts;

namespace SolsaRen.App.ViewModels
{
    /// <summary>
    /// Darstellung der Lizenz in den Einstellungen – aufbereitet fuer Anzeige,
    /// damit das Fenster nur Strings bekommt. Reine Projektionen, kein WPF: buildable und testbar.
    /// </summary>
    public static class LizenzAnzeige
    {
        /// <summary>Ab dieser Restlaufzeit erinnert ein Hinweisband den Lehrer.</summary>
        public const int ErinnerungTage = 3;

        public static string Datum(DateTime utc)
        {
            // The input is treated as UTC and shown in the machine's local time zone.
            DateTime d = utc.ToLocalTime();
            // German uses a numeric day.month.year pattern; otherwise en-GB gives day, abbreviated
            // month name and year.
            return d.ToString(Texts.Current.IsGerman ? "dd.MM.yyyy" : "d MMM yyyy",
                               Texts.Current.IsGerman ? CultureInfo.GetCultureInfo("de-DE")
                                                      : CultureInfo.GetCultureInfo("en-GB"));
        }

        /// <summary>
        /// Always two rows, Standard first, then Academy.
        /// </summary>
        public static IReadOnlyList<ProduktZeile> Produkte(BerechtigungsDaten daten, DateTime jetzt) =>
            [ Zeile(daten, Produkt.STANDARD, Texts.Current["ProduktStandard"], jetzt),
              Zeile(daten, Produkt.ACADEMY,  Texts.Current["ProduktAcademy"],  jetzt) ];

        private static ProduktZeile Zeile(BerechtigungsDaten daten, Produkt produkt,
                                          string name, DateTime jetzt)
        {
            // A null snapshot becomes an empty list, so both products then show as missing.
            var rechte = daten?.Rights.Where(r => r.Product == produkt).ToList()
                         ?? new List<Recht>();
            // A lifetime right outranks any dated right for the same product, and such a row never
            // offers an upgrade.
            if (rechte.Any(r => r.IsLifetime))
                return new ProduktZeile(name, Texts.Current["RechtDauerhaft"], true, false);
            // Only the Academy row can offer an upgrade, whether it is missing, running or
            // expired.
            if (rechte.Count == 0)
                return new ProduktZeile(name, Texts.Current["RechtFehlt"], false,
                                        produkt == Produkt.ACADEMY);

            // Every non-lifetime right is expected to carry ExpiresAt. With several dated rights,
            // the latest expiry decides.
            DateTime endet = rechte.Max(r => r.ExpiresAt!.Value);
            // The comparison is strict, so an expiry equal to jetzt already counts as expired.
            return endet > jetzt
                ? new ProduktZeile(name, string.Format(Texts.Current["RechtBis"], Datum(endet)),
                                   true, produkt == Produkt.ACADEMY)
                : new ProduktZeile(name, string.Format(Texts.Current["RechtAbgelaufen"], Datum(endet)),
                                   false, produkt == Produkt.ACADEMY);
        }

        /// <summary>Hinweis auf einen nahenden Ablauf – leer, solange die Academy noch mehrere Tage reicht.</summary>
        public static string Erinnerung(BerechtigungsDaten daten, DateTime jetzt)
        {
            DateTime? endet = daten?.ExpiryOf(Produkt.ACADEMY, jetzt);
            // Only strictly more than ErinnerungTage suppresses the text. For example, 3.5 days
            // left gives empty, while exactly 3 days or 2 days gives the reminder. A negative
            // difference also passes this check.
            if (endet == null || endet.Value - jetzt > TimeSpan.FromDays(ErinnerungTage))
                return string.Empty;
            // The reminder shows the Academy expiry date, not the remaining days.
            return string.Format(Texts.Current["PassErinnerung"], Datum(endet.Value));
        }

        /// <summary>Alle angemeldeten Geraete, sortiert: dieses Geraet immer zuerst.</summary>
        public static IReadOnlyList<GeraetZeile> Geraete(BerechtigungsDaten daten) =>
            daten?.Devices
                  .OrderByDescending(g => g.IsThis)
                  .Select(g => new GeraetZeile(
                      g.Id,
                      string.IsNullOrWhiteSpace(g.Name) ? g.Id : g.Name,
                      g.IsThis ? Texts.Current["DiesesGeraet"]
                               : string.Format(Texts.Current["ZuletztGesehen"], Datum(g.LastSeen)),
                      g.IsThis))
                  .ToList()
            ?? new List<GeraetZeile>();

        /// <summary>Ergebnis-Satz nach dem Einloesen eines Erweiterungs-Codes.</summary>
        public static string EinloeseSatz(EinloeseStatus status) => status switch
        {
            EinloeseStatus.Ok               => Texts.Current["EinloeseOk"],
            EinloeseStatus.CodeUnbekannt    => Texts.Current["EinloeseCodeUnbekannt"],
            EinloeseStatus.CodeVerbraucht   => Texts.Current["EinloeseCodeVerbraucht"],
            EinloeseStatus.StandardFehlt    => Texts.Current["EinloeseStandardFehlt"],
            EinloeseStatus.BereitsDauerhaft => Texts.Current["EinloeseBereitsDauerhaft"],
            EinloeseStatus.ZuVieleVersuche  => Texts.Current["EinloeseZuVieleVersuche"],
            _                               => Texts.Current["EinloeseLizenzUngueltig"],
        };
    }

    /// <summary>Eine Zeile in der Produkt-Tabelle des Lizenz-Tabs.</summary>
    public sealed record ProduktZeile(string Name, string Status, bool IsActive, bool CanUpgrade);

    /// <summary>Eine Zeile in der Geraete-Tabelle; nur fremde Geraete lassen sich freigeben.</summary>
    public sealed record GeraetZeile(string Id, string Name, string Detail, bool IsThis)
    {
        /// <summary>
        /// The current device can never be released from its own list.
        /// </summary>
        public bool CanRelease => !IsThis;
    }
}
