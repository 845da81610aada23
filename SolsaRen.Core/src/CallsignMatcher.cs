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

	private const int maxWörterVorn = 10;

	public static CallsignMatch Match(string transcript, FlightContext context) {

		var (vorn, hinten) = Rufzeichen(context);

		// Without any usable callsign every call is treated as addressed to us, with score 1.
		if (vorn is null && hinten.Length == 0) {

			return new CallsignMatch(1, IsAddressedToUs: true);
		}

		var wörter = NatoAlphabet
			.ResolveSpellingWords(RadioTextNormalizer.Tokenize(transcript))
			.Select(w => w.ToLowerInvariant())
			.ToArray();

		// An empty transcript can never be addressed to us.
		if (wörter.Length == 0) {
			return new CallsignMatch(Score: 0, IsAddressedToUs: false);
		}

		var rand = RandWörter(wörter);
		// Only digits and single letters take part in the suffix comparison; longer words are left
		// to the prefix comparison.
		var einzelzeichen = EinzelneZeichen(rand);

		var hintenTreffer = hinten.Length == 0
			? 0
			: (double)GemeinsameTeilfolge(hinten, einzelzeichen) / hinten.Length;

		if (vorn is null) {

			return Ergebnis(hintenTreffer);
		}

		var vornTreffer = VornÄhnlichkeit(vorn, rand);

		// The suffix weighs more than the prefix: prefix 0.8 and suffix 0.5 give 0.28 + 0.325 =
		// 0.605, just above the 0.6 threshold.
		var score = hinten.Length == 0
			? vornTreffer
			: 0.35 * vornTreffer + 0.65 * hintenTreffer;

		return Ergebnis(score);
	}

	private static CallsignMatch Ergebnis(double wert) {
		return new CallsignMatch(Math.Clamp(wert, 0, 1), wert >= AddressedThreshold);
	}

	/// <summary>
	/// Nur die ersten <see cref="maxWörterVorn"/> und die letzten fünf
	/// Wörter: dort steht das Rufzeichen in einem Funkspruch.
	/// </summary>
	private static string[] RandWörter(string[] wörter) {

		if (wörter.Length <= maxWörterVorn) {
			return wörter;
		}
		// For 12 words the first ten and the last five overlap; the repeated words do not hurt the
		// subsequence count.
		return wörter
			.Take(maxWörterVorn)
			.Concat(wörter.TakeLast(5))
			.ToArray();
	}

	/// <summary>
	/// Einzelne Zeichen aus Wörtern, die nur aus Ziffern oder aus einem
	/// Zeichen bestehen.
	/// </summary>
	private static string[] EinzelneZeichen(string[] wörter) {
		return wörter
			.Where(w => w.Length == 1 || w.All(char.IsAsciiDigit))
			.SelectMany(w => w.Select(c => c.ToString()))
			.ToArray();
	}

	private static (string? Vorn, string[] Hinten) Rufzeichen(FlightContext kontext) {

		// For an airline code whose spoken name is unknown and not given as a word, only the
		// flight number can be matched.
		var nurFlugnummer =
			CallsignResolver.IsAirlineCallsign(kontext.Callsign)
			&& !CallsignResolver.KnowsAirline(kontext.Callsign)
			&& !HatBuchstabenwort(kontext.SpokenCallsign);

		if (nurFlugnummer) {
			return (null, Zeichen(new[] { CallsignResolver.FlightNumber(kontext.Callsign) }));
		}

		if (!string.IsNullOrWhiteSpace(kontext.SpokenCallsign)) {

			var wörter = NatoAlphabet
				.ResolveSpellingWords(RadioTextNormalizer.Tokenize(kontext.SpokenCallsign))
				.Select(w => w.ToLowerInvariant())
				.ToArray();

			// Leading letter-only words of two or more characters form the prefix; everything
			// after them becomes the suffix, split into single characters.
			var vorn = wörter.TakeWhile(IstReinBuchstabenrufzeichen).ToArray();
			var hinten = Zeichen(wörter.Skip(vorn.Length));

			return (vorn.Length == 0 ? null : string.Concat(vorn), hinten);
		}

		if (string.IsNullOrWhiteSpace(kontext.Callsign)) {
			return (null, Array.Empty<string>());
		}

		var rufzeichen = kontext.Callsign.Trim();

		// Three leading letters are taken as an airline code and dropped, so "DLH123" leaves
		// "123"; shorter or other callsigns are used whole.
		var hintenroh = rufzeichen.Length > 3
			&& rufzeichen.Take(3).All(char.IsLetter)
				? rufzeichen[3..]
				: rufzeichen;

		return (null, Zeichen(new[] { hintenroh }));
	}

	/// <summary>
	/// Zerlegt die Wörter in einzelne, klein geschriebene Zeichen.
	/// </summary>
	private static string[] Zeichen(IEnumerable<string> v) {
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
	private static bool HatBuchstabenwort(string? w) {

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
	private static double VornÄhnlichkeit(string vorn, string[] wörter) {

		double beste = 0;

		for (int i = 0; i < wörter.Length; i++) {
			beste = Math.Max(beste, Gleichheit(vorn, wörter[i]));
			if (i + 1 < wörter.Length) {
				// Also tries two adjacent words joined, so a name split by the transcriber, such
				// as "luft hansa", still matches.
				beste = Math.Max(beste, Gleichheit(vorn, wörter[i] + wörter[i + 1]));
			}
		}
		return beste;
	}

	private static double Gleichheit(string vorn, string token) {

		if (vorn.Length == 0 || token.Length == 0) {
			return 0;
		}
		var abstand = Levenshtein(vorn, token);
		// Similarity is 1 minus distance over the longer length: "lufthansa" against "lufthans"
		// gives 1 - 1/9 ≈ 0.89.
		return 1 - (double)abstand / Math.Max(vorn.Length, token.Length);
	}

	private static int Levenshtein(string vorn, string token) {
		var vorher = new int[token.Length + 1];
		var aktuell = new int[token.Length + 1];
		for (int j = 0; j <= token.Length; j++) {
			vorher[j] = j;
		}
		for (int i = 1; i <= vorn.Length; i++) {
			aktuell[0] = i;
			for (int j = 1; j <= token.Length; j++) {
				var kosten = vorn[i - 1] == token[j - 1] ? 0 : 1;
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
	private static int GemeinsameTeilfolge(string[] hinten, string[] antwort) {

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
