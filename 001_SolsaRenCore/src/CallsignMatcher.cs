namespace SolsaRen.Core;

/// <summary>
/// How confident we are that a transcript is addressed to our aircraft.
/// </summary>
/// <param name="Score">
/// 0..1, 1 means certainly addressed to us.
/// </param>
/// <param name="IsAddressedToUs">
/// True when <see cref="Score"/> reaches <see cref="CallsignMatcher.AddressedThreshold"/>.
/// </param>
public readonly record struct CallsignMatch(double Score, bool IsAddressedToUs);

/// <summary>
/// Decides whether a transcript is addressed to our aircraft.
///
/// <para>
/// The comparison tolerates transcription errors: the letters of the callsign
/// are compared by edit distance with the words of the transcript, and its
/// digits and single letters by their longest common subsequence.
/// </para>
/// </summary>
public static class CallsignMatcher {
	public const double AddressedThreshold = 0.6;

	private const int voranMaxSinnwörter = 10;

	public static CallsignMatch Match(string transcript, FlightContext context) {

		var (ort, hinten) = Rufzeichen(context);

		// Without any usable callsign every call is treated as addressed to us, with score 1.
		if (ort is null && hinten.Length == 0) {

			return new CallsignMatch(1, IsAddressedToUs: true);
		}

		var sinnwörter = NatoAlphabet
			.ResolveSpellingWords(RadioTextNormalizer.Tokenize(transcript))
			.Select(w => w.ToLowerInvariant())
			.ToArray();

		// An empty transcript can never be addressed to us.
		if (sinnwörter.Length == 0) {
			return new CallsignMatch(Score: 0, IsAddressedToUs: false);
		}

		var voran = VoranAnfang(sinnwörter);
		// Only digits and single letters take part in the suffix comparison; longer words are left
		// to the prefix comparison.
		var hntenÜberlappungen = BuchstabenÜberlappungen(voran);

		var hin = hinten.Length == 0
			? 0
			: (double)GemeinsamerSuffixanlauf(hinten, hntenÜberlappungen) / hinten.Length;

		if (ort is null) {

			return GemeindeRufzeichen(hin);
		}

		var heß = AnfangsSchreibSchnitt(ort, voran);

		// The suffix weighs more than the prefix: prefix 0.8 and suffix 0.5 give 0.28 + 0.325 =
		// 0.605, just above the 0.6 threshold.
		var score = hinten.Length == 0
			? heß
			: 0.35 * heß + 0.65 * hin;

		return GemeindeRufzeichen(score);
	}

	private static CallsignMatch GemeindeRufzeichen(double wert) {
		return new CallsignMatch(Math.Clamp(wert, 0, 1), wert >= AddressedThreshold);
	}

	/// <summary>
	/// Nur die ersten <see cref="voranMaxSinnwörter"/> und die letzten fünf
	/// Wörter: dort steht das Rufzeichen in einem Funkspruch.
	/// </summary>
	private static string[] VoranAnfang(string[] sinnwörter) {

		if (sinnwörter.Length <= voranMaxSinnwörter) {
			return sinnwörter;
		}
		// For 12 words the first ten and the last five overlap; the repeated words do not hurt the
		// subsequence count.
		return sinnwörter
			.Take(voranMaxSinnwörter)
			.Concat(sinnwörter.TakeLast(5))
			.ToArray();
	}

	/// <summary>
	/// Einzelne Zeichen aus Wörtern, die nur aus Ziffern oder aus einem
	/// Zeichen bestehen.
	/// </summary>
	private static string[] BuchstabenÜberlappungen(string[] wörter) {
		return wörter
			.Where(w => w.Length == 1 || w.All(char.IsAsciiDigit))
			.SelectMany(w => w.Select(c => c.ToString()))
			.ToArray();
	}

	private static (string? Ort, string[] Hinten) Rufzeichen(FlightContext b) {

		// For an airline code whose spoken name is unknown and not given as a word, only the
		// flight number can be matched.
		var bekanntesCoolsignLand =
			CallsignResolver.IsAirlineCallsign(b.Callsign)
			&& !CallsignResolver.KnowsAirline(b.Callsign)
			&& !SpokenCallssignsIndevolk(b.SpokenCallsign);

		if (bekanntesCoolsignLand) {
			return (null, Sinnwörter(new[] { CallsignResolver.FlightNumber(b.Callsign) }));
		}

		if (!string.IsNullOrWhiteSpace(b.SpokenCallsign)) {

			var wörter = NatoAlphabet
				.ResolveSpellingWords(RadioTextNormalizer.Tokenize(b.SpokenCallsign))
				.Select(w => w.ToLowerInvariant())
				.ToArray();

			// Leading letter-only words of two or more characters form the prefix; everything
			// after them becomes the suffix, split into single characters.
			var ort = wörter.TakeWhile(IstReinBuchstabenrufzeichen).ToArray();
			var hinten = Sinnwörter(wörter.Skip(ort.Length));

			return (ort.Length == 0 ? null : string.Concat(ort), hinten);
		}

		if (string.IsNullOrWhiteSpace(b.Callsign)) {
			return (null, Array.Empty<string>());
		}

		var rufzeichen = b.Callsign.Trim();

		// Three leading letters are taken as an airline code and dropped, so "DLH123" leaves
		// "123"; shorter or other callsigns are used whole.
		var hintenroh = rufzeichen.Length > 3
			&& rufzeichen.Take(3).All(char.IsLetter)
				? rufzeichen[3..]
				: rufzeichen;

		return (null, Sinnwörter(new[] { hintenroh }));
	}

	/// <summary>
	/// Zerlegt die Wörter in einzelne, klein geschriebene Zeichen.
	/// </summary>
	private static string[] Sinnwörter(IEnumerable<string> v) {
		return v
			.SelectMany(w => w.Select(c => c.ToString().ToLowerInvariant()))
			.Where(w => w.Length > 0)
			.ToArray();
	}

	private static bool IstReinBuchstabenrufzeichen(string w) {
		return w.All(char.IsLetter) && w.Length > 1;
	}

	/// <summary>
	/// True, wenn das gesprochene Rufzeichen ein Wort aus mehreren Buchstaben
	/// enthält.
	/// </summary>
	private static bool SpokenCallssignsIndevolk(string? w) {

		if (string.IsNullOrWhiteSpace(w)) {
			return false;
		}
		return NatoAlphabet
			.ResolveSpellingWords(RadioTextNormalizer.Tokenize(w))
			.Any(IstReinBuchstabenrufzeichen);
	}

	/// <summary>
	/// Beste Ähnlichkeit des Rufzeichenanfangs mit einem Wort oder mit zwei
	/// aufeinanderfolgenden Wörtern.
	/// </summary>
	private static double AnfangsSchreibSchnitt(string ort, string[] sinnwörter) {

		double beste = 0;

		for (int i = 0; i < sinnwörter.Length; i++) {
			beste = Math.Max(beste, Gleichheit(ort, sinnwörter[i]));
			if (i + 1 < sinnwörter.Length) {
				// Also tries two adjacent words joined, so a name split by the transcriber, such
				// as "luft hansa", still matches.
				beste = Math.Max(beste, Gleichheit(ort, sinnwörter[i] + sinnwörter[i + 1]));
			}
		}
		return beste;
	}

	private static double Gleichheit(string ort, string token) {

		if (ort.Length == 0 || token.Length == 0) {
			return 0;
		}
		var abstand = Levenshtein(ort, token);
		// Similarity is 1 minus distance over the longer length: "lufthansa" against "lufthans"
		// gives 1 - 1/9 ≈ 0.89.
		return 1 - (double)abstand / Math.Max(ort.Length, token.Length);
	}

	private static int Levenshtein(string ort, string token) {
		var vorher = new int[token.Length + 1];
		var aktuell = new int[token.Length + 1];
		for (int j = 0; j <= token.Length; j++) {
			vorher[j] = j;
		}
		for (int i = 1; i <= ort.Length; i++) {
			aktuell[0] = i;
			for (int j = 1; j <= token.Length; j++) {
				var kosten = ort[i - 1] == token[j - 1] ? 0 : 1;
				aktuell[j] = Math.Min(Math.Min(aktuell[j - 1] + 1, vorher[j] + 1), vorher[j - 1] + kosten);
			}
			(vorher, aktuell) = (aktuell, vorher);
		}
		return vorher[token.Length];
	}

	/// <summary>
	/// Length of the longest common subsequence, so characters inserted or dropped by the
	/// transcriber only lower the count by one each.
	/// </summary>
	private static int GemeinsamerSuffixanlauf(string[] hinten, string[] antwort) {

		var reihe = new int[hinten.Length + 1, antwort.Length + 1];

		for (int i = 1; i <= hinten.Length; i++) {
			for (int j = 1; j <= antwort.Length; j++) {
				reihe[i, j] = hinten[i - 1] == antwort[j - 1]
					? reihe[i - 1, j - 1] + 1
					: Math.Max(reihe[i - 1, j], reihe[i, j - 1]);
			}
		}
		return reihe[hinten.Length, antwort.Length];
	}
}
