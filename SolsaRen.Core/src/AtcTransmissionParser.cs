using System.Text.RegularExpressions;

namespace SolsaRen.Core;

/// <summary>Parst normalisierte ATC-Transkriptionen in strukturierte Anweisungen.</summary>
public sealed class AtcTransmissionParser
{
  private const RegexOptions _regexOptions = RegexOptions.IgnoreCase | RegexOptions.Compiled;

  // ── NATO alphabet ───────────────────────────────────────────────────────────

  /// <summary>
  /// Alternation of all NATO phonetic alphabet words.
  /// </summary>
  private const string _natPat =
    "alpha|bravo|charlie|delta|echo|foxtrot|golf|hotel|india|juliet{1,2}|kilo|lima|mike|" +
    "november|oscar|papa|quebec|romeo|sierra|tango|uniform|victor|whiskey|x-?ray|yankee|zulu";

  /// <summary>
  /// A callsign word: any NATO phonetic, optionally followed by up to two digits (e.g. "delta 23").
  /// </summary>
  private const string _callsignWord = "(?:" + _natPat + ")\\s*\\d{0,2}";

  /// <summary>
  /// Pattern supporting 1 to 6 callsign words, optionally separated by commas or "and"
  /// (e.g. "tango six five, papa juliet two six, yankee echo five eight five").
  /// </summary>
  private const string _callsignOrChain =
    _callsignWord + "(?:\\s*(?:,|and)?\\s*" + _callsignWord + "){0,5}";

  /// <summary>
  /// A location: holding point (by runway or by NATO name), runway, stand, gate or apron.
  /// </summary>
  private const string _locationPat =
    "holding\\s+point\\s+runway\\s+\\d{1,2}\\s*(?:left|right|cent(?:er|re))?|" +
    "holding\\s+point\\s+" + _callsignWord + "|" +
    "runway\\s+\\d{1,2}\\s*(?:left|right|cent(?:er|re))?|" +
    "(?:stand|gate|apron)\\s+\\w+(?:\\s+\\d{1,3})?";

  /// <summary>
  /// A runway with its number and an optional side, spoken ("25 left") or written ("25l").
  /// </summary>
  private const string _runwayPat =
    "runway\\s+(?<runwayNumber>\\d{1,2})\\s*(?<side>left|right|cent(?:er|re)|[lrc])?\\b";

  /// <summary>
  /// The level of a climb, descent or maintain: three digits as a flight level (not followed by
  /// feet or knots), otherwise an altitude in feet (not followed by knots).
  /// </summary>
  private const string _levelPat =
    @"(?:(?:flight\s+level\s+|fl\s+|level\s+)?(?<fl>\d{3})(?!\s*(?:feet|knots|kt)\b)|(?:altitude\s+)?(?<freeText>\d{3,5})(?!\s*(?:knots|kt)\b)(?:\s+feet)?)\b";

  // ── Location patterns ───────────────────────────────────────────────────────

  /// <summary>
  /// All individually compiled regexes start here.
  /// Every pattern is compiled (with RegexOptions.Compiled) once and cached
  /// for the lifetime of the application — no per-Parse() allocation overhead.
  /// </summary>
  private static readonly Regex _callsignRe = new(
    "(?<firstword>" + _natPat + ")\\s*(?<suffix>\\d{0,2})(?:\\s*(?:,|and)?\\s*" + _callsignWord + "){0,5}",
    _regexOptions);

  /// <summary>
  /// Regex instances are safe to share across threads, so these static patterns can serve
  /// concurrent Parse calls.
  /// </summary>
  private static readonly Regex _climbRe = new(
    @"\b(?:climb|continue\s+climb(?:ing)?)\s+(?:and\s+maintain\s+)?" + _levelPat,
    _regexOptions);

  private static readonly Regex _descendRe = new(
    @"\bdescend\s+(?:and\s+maintain\s+)?" + _levelPat,
    _regexOptions);

  private static readonly Regex _maintainRe = new(
    @"(?<!\b(?:climb(?:ing)?|descend)\s+and\s+)\bmaintain\s+" + _levelPat,
    _regexOptions);

  private static readonly Regex _headingRe = new(
    @"\b(?:turn\s+(?<direction>left|right)\s+)?heading\s+(?<heading>\d{3})\b",
    _regexOptions);

  private static readonly Regex _turnRe = new(
    @"\bturn\s+(left|right)\b",
    _regexOptions);

  private static readonly Regex _speedRe = new(
    @"\b(?<verb>maintain|reduce|increase|decrease)\s+(?:to\s+)?(?:speed\s+)?(?:to\s+)?(?<speed>\d{3})(?:\s+(?:knots|kt))?\b",
    _regexOptions);

  private static readonly Regex _squawkRe = new(
    @"\bsquawk\s+(?<code>\d{4})\b",
    _regexOptions);

  private static readonly Regex _qnhRe = new(
    @"\bqnh\s+(?<value>\d{3,4})\b(?!\s+inhg)",
    _regexOptions);

  /// <summary>
  /// This pattern needs the trailing "inhg". The plain QNH pattern above matches 3 or 4 digits
  /// without it.
  /// </summary>
  private static readonly Regex _qnhInhgRe = new(
    @"\bqnh\s+(?<value>\d{4})\s+inhg\b",
    _regexOptions);

  private static readonly Regex _frequencyRe = new(
    @"\b(?<verb>contact|monitor)\s+(?<facility>\w+(?:\s+\w+)?)\s+(?:on\s+)?(?:the\s+)?(?<frequency>\d{3}[.,]\d{1,3})\b",
    _regexOptions);

  private static readonly Regex _pushbackRe = new(
    @"\bpush\s*back\s+(?<name>\w+(?:\s+\w+)?)\s+(?:may|clear|cleared|pushback(?:\s+is)?)",
    _regexOptions);

  /// <summary>
  /// The lazy "r" group stops before "runway" when no number follows, before "holding point",
  /// before a "via" that does not lead into a runway or taxiway, before "to", or at a comma or the
  /// end. A "via"
  /// after the destination fills "r" too.
  /// </summary>
  private static readonly Regex _taxiRe = new(
    @"\btaxi\s+(?:via\s+(?<r>[^,]+?)(?=\s+runway(?!\s+\d{1,2})|\s+holding\s+point|\s+via(?!\s+\w+\s+(?:runway|taxiway))|\s+to\s|,|$)\s*,?)?" +
    @"\s*(?:to\s+)?(?:(?<another>(?:runway|stand|gate|apron|parking|holding\s+point)\s+&\s+(?:runway|stand|gate|apron|parking|holding\s+point)\b.+)|(?<dest>(?:stand|gate|apron|parking|holding\s+point)\b.+?|(?!(?:for|to|according|while)\b).+?))(?:\s+via\s+(?<r>.+))?$",
    _regexOptions);

  /// <summary>
  /// The lookahead and the consuming group use the same alternation, so the target is captured in
  /// "ray" and also included in the match text.
  /// </summary>
  private static readonly Regex _holdShortRe = new(
    @"(?:hold\s+short|remain(?:\s+(?:here|at|sure))?)\s+(?:of\s+)?" +
    @"(?=(?<ray>runway\s+(?<runwayNumber>\d+)|stand\s+\w+|gate\s+\w+|apron|taxiway\s+\w+|parking|holding\s+point\s+\w+))" +
    @"(?:runway\s+\d+|stand\s+\w+|gate\s+\w+|apron|taxiway\s+\w+|parking|holding\s+point\s+\w+)",
    _regexOptions);

  private static readonly Regex _crossRe = new(
    @"\bcross\s+" + _runwayPat,
    _regexOptions);

  private static readonly Regex _vacateRe = new(
    @"\b(?<at>next|at|after|before|for)\b\s+(?<next>runway\s+\d+[lrc]?|" + _callsignWord + @")\s+" +
    @"turn\s+(?<side>left|right)\s+(.+)",
    _regexOptions);

  /// <summary>
  /// The runway follows the phrase or comes before it.
  /// </summary>
  private static readonly Regex _lineUpRe = new(
    @"\b(?:" + _runwayPat + @"\s+)?(?:line\s+up(?:\s+and\s+wait)|hold(?:\s+your\s+position))\b(?:\s+" + _runwayPat + ")?",
    _regexOptions);

  private static readonly Regex _takeoffClearRe = new(
    @"\b(?:" + _runwayPat + @"\s+)?(?:(line\s+up(?:\s+and\s+wait)\.?(?:\s+and\s+(?:hold|wait)(?:\s+position)?)?|hold\s+your\s+position)\.?\s*)?(?:cleared\s+for\s+take\s*off|takeoff\s+clearance)\b" +
    @"(?:\s+" + _runwayPat + ")?",
    _regexOptions);

  private static readonly Regex _landingClearRe = new(
    @"\b(?:" + _runwayPat + @"\s+)?cleared\s+to\s+land\b(?:\s+" + _runwayPat + ")?",
    _regexOptions);

  /// <summary>
  /// The runway part matches only when the number ends in l, r or c.
  /// </summary>
  private static readonly Regex _approachRe = new(
    @"\bcleared\s+for\s+the\s+(?<type>\w+)\s+approach(?:\s+(?:runway\s+)?(?<runwayNumber>\d+)(?<side>[lrc])\b)?",
    _regexOptions);

  private static readonly Regex _ifrRe = new(
    @"\b(you\s+(?:are\s+)?)(cleared\s+to|cleared)" +
    @"(?=\s+(.+?)(?:\s+,?\s*(maintain\s+\d+|climb\s+(?:and\s+maintain\s+)?\d+)|\s+cross.+|flight\s+level)?(?:\s+,\s+|\s+,|,|$))" +
    @"\s+(?<clearance>.+?)(?=\s+,?\s*(?<flightLevel>maintain\s+\d+|climb\s+(?:and\s+maintain\s+)?\d+)|\s+cross.+|flight\s+level|$)(.*)$",
    _regexOptions);

  private static readonly Regex _directRe = new(
    @"\bdirect\s+(?<wp>" + _callsignWord + @")\b",
    _regexOptions);

  private static readonly Regex _resumeRe = new(
    @"\bresume\s+(your\s+navigation|own\s+navigation)\b",
    _regexOptions);

  private static readonly Regex _goAroundRe = new(
    @"\bgo\s+around\b",
    _regexOptions);

  private static readonly Regex _radarContactRe = new(
    @"\bradar\s+contact\b",
    _regexOptions);

  private static readonly Regex _standbyRe = new(
    @"\bstandby\b",
    _regexOptions);

  private static readonly Regex _sayAgainRe = new(
    @"\bsay\s+again\b",
    _regexOptions);

  // ── Public API ───────────────────────────────────────────────────────────────

  /// <summary>Parst einen Transkript-Text anhand des angegebenen Flugkontexts.</summary>
  public ParsedTransmission Parse(string transcript, FlightContext context)
  {
    // A null transcript is treated as empty here and in every later use, so Parse never passes
    // null on.
    string normalized = RadioTextNormalizer.Normalize(transcript ?? string.Empty);
    CallsignMatch callsignMatch = CallsignMatcher.Match(transcript ?? string.Empty, context);

    // Extraction runs on the vor-normalised, normalised and phrase-corrected text, not on
    // `normalized` above. Positions therefore index into that corrected text. Ordering by Position
    // interleaves the per-pattern results into spoken order, and because OrderBy is stable,
    // instructions at the same position keep their pattern order.
    List<AtcInstruction> instructions = Extract(AtcPhraseCorrector.Correct(RadioTextNormalizer.Normalize(AtcPhraseCorrector.VorNormalisierung(transcript ?? string.Empty)))).OrderBy(instruction => instruction.Position).ToList();

    return new ParsedTransmission(
      transcript ?? string.Empty,
      normalized,
      callsignMatch.Score,
      callsignMatch.IsAddressedToUs,
      instructions);
  }

  /// <summary>Extrahiert strukturierte ATC-Anweisungen aus einer bereits normalisierten Transkription.</summary>
  private static IEnumerable<AtcInstruction> Extract(string normalized)
  {
    Match callsign = _callsignRe.Match(normalized);
    // Without a callsign match the clearance callsign stays empty, never null.
    string transmissionCallsign = callsign.Success ? $"{callsign.Groups["firstword"].Value} {callsign.Groups["suffix"].Value}" : string.Empty;

    // Climb
    foreach (Match m in _climbRe.Matches(normalized))
    {
      yield return Loc(new ClimbInstruction(Level(m), IsFlightLevel(m)), m);
    }

    // Descend
    foreach (Match m in _descendRe.Matches(normalized))
    {
      yield return Loc(new DescendInstruction(Level(m), IsFlightLevel(m)), m);
    }

    // Maintain altitude
    foreach (Match m in _maintainRe.Matches(normalized))
    {
      yield return Loc(new MaintainAltitudeInstruction(Level(m), IsFlightLevel(m)), m);
    }

    // Heading (with optional turn prefix in same match)
    var headingMatches = _headingRe.Matches(normalized);
    foreach (Match m in headingMatches)
    {
      // Without a turn word the heading has no direction.
      TurnDirection direction = m.Groups["direction"].Value.ToLowerInvariant() switch
        { "left" => TurnDirection.Left, "right" => TurnDirection.Right, _ => TurnDirection.None };
      yield return Loc(new HeadingInstruction(m.Groups["heading"].Value, direction), m);
    }

    // Standalone turn (left/right without "heading")
    foreach (Match m in _turnRe.Matches(normalized))
    {
      // Skip if heading pattern already covers this position
      if (headingMatches.Any(t => m.Index >= t.Index && m.Index < t.Index + t.Length))
      {
        continue;
      }

      // The turn direction is not recorded for a standalone turn.
      yield return Loc(new HeadingInstruction(m.Groups["heading"].Value, TurnDirection.None), m);
    }

    // Speed
    foreach (Match m in _speedRe.Matches(normalized))
    {
      // The verb gives the qualifier that the explanation words: slower, faster or maintain.
      string qualifier = m.Groups["verb"].Value.ToLowerInvariant() switch
                         {
                           "reduce" or "decrease" => "langsamer",
                           "increase" => "schneller",
                           _ => string.Empty
                         };
      yield return Loc(new SpeedInstruction(m.Groups["speed"].Value, qualifier), m);
    }

    // Squawk
    foreach (Match m in _squawkRe.Matches(normalized))
    {
      yield return Loc(new SquawkInstruction(m.Groups["code"].Value), m);
    }

    // QNH INHG
    foreach (Match m in _qnhInhgRe.Matches(normalized))
    {
      string inches = m.Groups["value"].Value;
      // The value is split after its second character, so "2992" becomes "29.92". The group is
      // always 4 digits long, so both slices are non-empty.
      yield return Loc(new QnhInstruction(inches[..2] + "." + inches[2..], true), m);
    }

    // QNH
    foreach (Match m in _qnhRe.Matches(normalized))
    {
      yield return Loc(new QnhInstruction(m.Groups["value"].Value, false), m);
    }

    // Frequency change (contact / monitor)
    foreach (Match m in _frequencyRe.Matches(normalized))
    {
      bool monitor = m.Groups["verb"].Value.Equals("monitor", StringComparison.OrdinalIgnoreCase);
      yield return Loc(new FrequencyChangeInstruction(
        FixFacilityName(m.Groups["facility"].Value.Trim()),
        m.Groups["frequency"].Value,
        monitor), m);
    }

    // Pushback
    foreach (Match m in _pushbackRe.Matches(normalized))
    {
      yield return Loc(new PushbackInstruction(m.Groups["name"].Value), m);
    }

    // Taxi instruction
    foreach (Match m in _taxiRe.Matches(normalized))
    {
      // When no "dest" was captured, the "via" text becomes the destination. "viaPart" falls back
      // to the same text when "another" is missing, so a single via-only phrase fills both fields.
      string destPart = !m.Groups["dest"].Success || m.Groups["dest"].Value.Length == 0
        ? m.Groups["r"].Value.Trim()
        : m.Groups["dest"].Value.Trim();
      string viaPart = !m.Groups["another"].Success || m.Groups["another"].Value.Length == 0
        ? m.Groups["r"].Value.Trim()
        : m.Groups["another"].Value.Trim();

      // A taxi match that yields neither a destination nor a route produces no instruction.
      if (destPart.Length == 0 && viaPart.Length == 0)
      {
        continue;
      }

      string viaTaxiways = string.Empty;
      // A destination starting with "taxiway" is really a route. It moves into viaTaxiways and the
      // destination is left empty.
      if (destPart.StartsWith("taxiway", StringComparison.OrdinalIgnoreCase))
      {
        viaTaxiways = FixCallsignAlphabet(destPart["taxiway".Length..].Trim());
        destPart = string.Empty;
      }
      else if (destPart.StartsWith("stand", StringComparison.OrdinalIgnoreCase) ||
               destPart.StartsWith("position", StringComparison.OrdinalIgnoreCase) ||
               destPart.StartsWith("parking", StringComparison.OrdinalIgnoreCase))
      {
        destPart = FixStandName(destPart);
      }
      else
      {
        destPart = FixCallsignAlphabet(destPart);
      }

      yield return Loc(new TaxiInstruction(
        destPart,
        FixViaPart(viaPart),
        viaTaxiways), m);
    }

    // Hold short
    foreach (Match m in _holdShortRe.Matches(normalized))
    {
      string target = !m.Groups["runwayNumber"].Success ? m.Groups["ray"].Value : "runway " + NatoLetter(m.Groups["runwayNumber"].Value);
      // A result of "on" or blank is not a real hold-short target and is dropped.
      if (string.Equals(target, "on", StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(target))
      {
        continue;
      }

      yield return Loc(new HoldShortInstruction(target), m);
    }

    // Cross runway
    foreach (Match m in _crossRe.Matches(normalized))
    {
      yield return Loc(new CrossRunwayInstruction(Runway(m)), m);
    }

    // Vacate (at runway X turn left/right after landing)
    foreach (Match m in _vacateRe.Matches(normalized))
    {
      // "next" is the word the explanation knows; otherwise the turn side is the direction.
      yield return Loc(new VacateRunwayInstruction(
        m.Groups["at"].Value.Equals("next", StringComparison.OrdinalIgnoreCase) ? "NÄCHSTE" : m.Groups["side"].Value.ToUpperInvariant(),
        FixViaPart(m.Groups["next"].Value.Trim())), m);
    }

    // Line up and wait
    foreach (Match m in _lineUpRe.Matches(normalized))
    {
      yield return Loc(new LineUpAndWaitInstruction(Runway(m)), m);
    }

    // Takeoff clearance
    foreach (Match m in _takeoffClearRe.Matches(normalized))
    {
      yield return Loc(new TakeoffClearanceInstruction(
        Runway(m),
        string.Empty), m);
    }

    // Landing clearance
    foreach (Match m in _landingClearRe.Matches(normalized))
    {
      yield return Loc(new LandingClearanceInstruction(
        Runway(m),
        string.Empty), m);
    }

    // Approach clearance
    foreach (Match m in _approachRe.Matches(normalized))
    {
      yield return Loc(new ApproachClearanceInstruction(
        m.Groups["type"].Value.ToUpperInvariant(),
        Runway(m)), m);
    }

    // IFR route clearance
    foreach (Match m in _ifrRe.Matches(normalized))
    {
      // The clearance names no departure; the climb or maintain that follows is the initial climb.
      yield return Loc(new IfrClearanceInstruction(
        m.Groups["clearance"].Value.ToUpperInvariant(),
        string.Empty,
        FixViaPart(m.Groups["flightLevel"].Value.Trim())), m);
    }

    // Direct to waypoint
    foreach (Match m in _directRe.Matches(normalized))
    {
      yield return Loc(new DirectToInstruction(m.Groups["wp"].Value.ToUpperInvariant()), m);
    }

    // Resume own navigation
    foreach (Match m in _resumeRe.Matches(normalized))
    {
      yield return Loc(new ResumeOwnNavigationInstruction(), m);
    }

    // Go around
    foreach (Match m in _goAroundRe.Matches(normalized))
    {
      yield return Loc(new GoAroundInstruction(), m);
    }

    // Radar contact
    foreach (Match m in _radarContactRe.Matches(normalized))
    {
      yield return Loc(new RadarContactInstruction(), m);
    }

    // Standby
    foreach (Match m in _standbyRe.Matches(normalized))
    {
      yield return Loc(new StandbyInstruction(), m);
    }

    // Say again
    foreach (Match m in _sayAgainRe.Matches(normalized))
    {
      yield return Loc(new SayAgainInstruction(), m);
    }
  }

  /// <summary>Returns a copy of <paramref name="instruction"/> with Position and RawMatch set from the match.</summary>
  private static T Loc<T>(T instruction, Match match) where T : AtcInstruction
  {
    // The `with {}` copy gets Position and RawMatch set, so the instance passed in is left
    // untouched.
    return (T)((AtcInstruction)instruction with { Position = match.Index, RawMatch = match.Value });
  }

  private static string Level(Match m)
  {
    return !m.Groups["fl"].Success ? m.Groups["freeText"].Value : m.Groups["fl"].Value;
  }

  /// <summary>Returns <c>true</c> if the flight level group was explicitly captured in this match.</summary>
  private static bool IsFlightLevel(Match m)
  {
    return m.Groups["fl"].Success;
  }

  /// <summary>Returns the value of <c>runwayNumber</c> with the side from the <c>side</c> group appended as L, R or C.</summary>
  private static string Runway(Match m)
  {
    if (!m.Groups["runwayNumber"].Success)
    {
      return string.Empty;
    }

    string runway = m.Groups["runwayNumber"].Value;
    string side = m.Groups["side"].Value.ToLowerInvariant();
    // Spoken or written sides become the designator letter, for example "27" with "left" gives
    // "27L". Any other side value leaves the number unchanged.
    runway = side is "left" or "l"
                  ? runway + "L"
                  : side is "right" or "r" ? runway + "R" : side is "center" or "centre" or "c" ? runway + "C" : runway;

    return runway;
  }

  // ── Private helpers ──────────────────────────────────────────────────────────

  /// <summary>
  /// Replaces NATO phonetic words.
  /// Used for callsigns, taxiway names and destinations.
  /// </summary>
  private static readonly Regex NatoWordPattern = new Regex(
    @"\b(alpha|bravo|charlie|delta|echo|foxtrot|golf|hotel|india|juliet{1,2}|kilo|lima|mike|" +
    @"november|oscar|papa|quebec|romeo|sierra|tango|uniform|victor|whiskey|x-?ray|yankee|zulu|y)\b",
    _regexOptions);

  private static string FixCallsignAlphabet(string text)
  {
    return NatoWordPattern.Replace(text, m => NatoLetter(m.Value));
  }

  /// <summary>
  /// Converts a single NATO phonetic word to its letter; any other word is upper-cased.
  /// </summary>
  private static string NatoLetter(string w)
  {
    char? letter = NatoAlphabet.ToLetter(w);
    // Words that are not a NATO word keep their letters but are upper-cased.
    return letter != null ? letter.Value.ToString() : w.ToUpperInvariant();
  }

  /// <summary>
  /// Keeps the first word and converts the following words to letters or upper case,
  /// appending pure digit words to the preceding item.
  /// </summary>
  private static string FixStandName(string text)
  {
    string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // With fewer than two words there is nothing to convert, so the input is returned unchanged.
    if (words.Length < 2)
    {
      return text;
    }

    string first = words[0];
    List<string> parts = new();
    foreach (string word in words.Skip(1))
    {
      char? letter = NatoAlphabet.ToLetter(word);
      string converted = letter != null ? letter.Value.ToString().ToUpperInvariant() : word.ToUpperInvariant();
      // A pure digit word is glued onto the item before it, so "stand bravo 12" comes out with
      // "12" appended to the letter for bravo. A digit word directly after the first word has
      // nothing before it in parts and stays separate.
      if (parts.Count > 0 && word.All(char.IsAsciiDigit))
      {
        parts[^1] += converted;
        continue;
      }

      parts.Add(converted);
    }

    return first + " " + string.Join(' ', parts);
  }

  private static string FixFacilityName(string text)
  {
    // Empty text is returned as is, since splitting it would yield nothing to capitalise.
    if (text.Length == 0)
    {
      return text;
    }

    var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries)
      .Select(w => char.ToUpperInvariant(w[0]) + w[1..]);
    return string.Join(' ', words);
  }

  private static string FixViaPart(string? text)
  {
    // Null, empty or whitespace-only input all give an empty string.
    if (string.IsNullOrWhiteSpace(text))
    {
      return string.Empty;
    }

    // Commas count as separators just like spaces, and the word "via" itself is discarded. Every
    // remaining word becomes its NATO letter or is upper-cased, so "via alpha, bravo" gives the
    // two letters joined by a space.
    var words = text.Split([' ', ','], StringSplitOptions.RemoveEmptyEntries)
      .Where(t => !t.Equals("via", StringComparison.OrdinalIgnoreCase))
      .Select(NatoLetter);
    return string.Join(' ', words);
  }
}
