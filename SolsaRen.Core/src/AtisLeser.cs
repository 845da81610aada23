using System.Text.RegularExpressions;

namespace SolsaRen.Core;

/// <summary>
/// Liest aus einer Funkmeldung die ATIS-Angaben
/// (Kennung, QNH, Pisten, Station).
///
/// <para>
/// Deterministisch: kein Modell, kein State. Alles wird über Muster geparst,
/// die mehrere Schreibweisen erwarten.
/// </para>
/// </summary>
public static partial class AtisLeser {

	/// <summary>
	/// Wörter vor „information″, die kein Stationsname sind.
	/// </summary>
	private static readonly HashSet<string> zahlwörter =
		new(StringComparer.OrdinalIgnoreCase) {
			"one", "two", "three", "four", "five",
			"six", "seven", "eight", "nine", "ten"
		};

	/// <summary>
	/// Mutable holder so Ergänze can collect runways from several patterns into one ordered list
	/// without duplicates.
	/// </summary>
	private sealed class RunwayAccumulator {
		public readonly List<string> Runways = new();
	}

	/// <summary>
	/// Liest Kennung, QNH, Pisten und Station aus einer Meldung der Form
	/// <i>&lt;station&gt; atis information &lt;kennung&gt;</i>. Liefert
	/// <see langword="null"/>, wenn keine Kennung erkannt wird oder weder QNH,
	/// Pisten noch weitere Wetterangaben im Text stehen.
	/// </summary>
	public static AtisInfo? Lies(string? text) {

		// Null, empty or whitespace-only text yields no ATIS rather than an exception.
		if (string.IsNullOrWhiteSpace(text)) {
			return null;
		}
		var t = RadioTextNormalizer.Normalize(text);

		var treffer = ATISInformation().Match(t);

		// A single ASCII letter is taken as is; any other word is handed to NatoAlphabet. No
		// letter means no ATIS at all.
		var kennung = treffer.Success
			? KennungAusText(treffer.Groups["k"].Value)
			: null;

		if (kennung is null) {
			return null;
		}

		var qnh = QnhAusText(t);
		var pisten = PistenAusText(t);

		// An "information X" phrase alone is not enough; at least a pressure, a runway or another
		// weather keyword must also be present.
		if (qnh.Length == 0 && pisten.Length == 0 && !WeitereAngabeIstImText().IsMatch(t)) {
			return null;
		}

		// The optional word before "information" (or before "atis"/"arrival"/"departure") is only
		// a station candidate; StationAusText may reject it.
		var passendeStation = StationAusText(treffer.Groups["ort"].Value);

		return new AtisInfo(
			kennung.Value,
			qnh,
			pisten,
			passendeStation
		);
	}

	private static char? KennungAusText(string wort) {

		if (wort.Length != 1 || !char.IsAsciiLetter(wort[0])) {
			return NatoAlphabet.ToLetter(wort);
		}
		return char.ToUpperInvariant(wort[0]);
	}

	private static string StationAusText(string ort) {

		// Words of one or two letters, number words such as "two information" and words starting
		// with a digit are not used as station names.
		if (ort.Length <= 2 || zahlwörter.Contains(ort) || char.IsDigit(ort[0])) {
			return string.Empty;
		}
		return char.ToUpperInvariant(ort[0]) + ort[1..];
	}

	private static string QnhAusText(string d) {

		var direkt = QnhAusBekanntemSpruch().Match(d);

		if (direkt.Success) {
			return direkt.Groups["q"].Value;
		}

		var altimeter = QnhAusAltimeterSpruch().Match(d);

		if (altimeter.Success) {
			var wert = altimeter.Groups["a"].Value;
			// The altimeter value has exactly four digits, so "2992" becomes "29.92", which
			// AtisInfo.QnhInZoll then reads as inches.
			return wert[..2] + "." + wert[2..];
		}

		return string.Empty;
	}

	/// <summary>
	/// Bis zu drei Pisten in der Reihenfolge ihrer Nennung; Kurzformen werden
	/// nur gesucht, wenn sonst keine Piste gefunden wurde.
	/// </summary>
	private static string PistenAusText(string d) {

		var angaben = new RunwayAccumulator();

		foreach (Match treffer in PistenAusGebrauchsMuster().Matches(d)) {
			Ergänze(treffer, angaben);
		}

		foreach (Match treffer in PistenAusEinzelSatz().Matches(d)) {
			Ergänze(treffer, angaben);
		}

		// Bare forms like "26l" are tried only as a fallback and only in text containing a period,
		// since they also match outside runway phrases.
		if (angaben.Runways.Count == 0 && d.Contains('.')) {
			foreach (Match treffer in PistenAusKurzwort().Matches(d)) {
				Ergänze(treffer, angaben);
			}
		}

		// Only the first three distinct runways are kept, joined by an en dash, e.g. "20L–20R".
		return string.Join("–", angaben.Runways.Take(3));
	}

	private static void Ergänze(Match treffer, RunwayAccumulator angaben) {

		// Single digits are padded so "runway 9" and "runway 09" both give "09" and deduplicate.
		var nummer = treffer.Groups["rwy"].Value.PadLeft(2, '0');

		var seite = treffer.Groups["s"].Value.ToLowerInvariant() switch {
			"l" or "left"              => "L",
			"r" or "right"             => "R",
			"c" or "center" or "centre" => "C",
			_                          => string.Empty
		};

		var piste = nummer + seite;

		if (!int.TryParse(nummer, out var zahl)) {
			return;
		}

		// Runway numbers outside 1..36 are dropped, e.g. "00" or "45".
		if (zahl is < 1 or > 36) {
			return;
		}

		// A runway named by both patterns is kept once, at the position of its first match.
		if (!angaben.Runways.Contains(piste)) {
			angaben.Runways.Add(piste);
		}
	}

	[GeneratedRegex(@"\b(?:(?<ort>(?!(?:arrival|departure|atis)\b)[a-z]+)\s+)?(?:arrival\s+|departure\s+)?(?:atis\s+)?information\s+(?<k>[a-z]+)\b")]
	private static partial Regex ATISInformation();

	[GeneratedRegex(@"\bqnh\s+(?<q>\d{3,4})\b")]
	private static partial Regex QnhAusBekanntemSpruch();

	// Das gesprochene „altimeter″ statt „qnh″, Wert in Zoll ohne Punkt.
	[GeneratedRegex(@"\baltimeter\s+(?<a>\d{4})\b")]
	private static partial Regex QnhAusAltimeterSpruch();

	[GeneratedRegex(@"\brunways?\s+(?:in\s+use\s+|for\s+(?:landing|departure|arrival|takeoff|take\s+off)s?\s+)?(?<rwy>\d{1,2})(?:\s*(?<s>left|right|center|centre|l|r|c)\b)?")]
	private static partial Regex PistenAusGebrauchsMuster();

	[GeneratedRegex(@"\b(?:landing|departure|arrival|takeoff)\s+runways?\s+(?<rwy>\d{1,2})(?:\s*(?<s>left|right|center|centre|l|r|c)\b)?")]
	private static partial Regex PistenAusEinzelSatz();

	// Kurzformen wie „26l″.
	[GeneratedRegex(@"\b(?<rwy>\d{1,2})(?<s>[lrc])\b")]
	private static partial Regex PistenAusKurzwort();

	[GeneratedRegex(@"\b(?:transition\s+level|wind|visibility|cavok|temperature|dew\s*point|clouds?|broken|scattered|overcast)\b")]
	private static partial Regex WeitereAngabeIstImText();
}
