namespace SolsaRen.Core;

/// <summary>
/// Bereitet aufgenommenes Funkaudio für die Spracherkennung auf:
/// Gleichanteil entfernen, Hoch- und Tiefpass, Stille an den Rändern kürzen,
/// Pegel normalisieren.
/// </summary>
public static class AudioAufbereitung {

	private const int abtastrate = 16_000;

	private const float peakZiel = 0.8f;
	private const float maximaleVerstärkung = 20f;

	private const float rauschenschwelle = 0.002f;

	private const double tiefpaßgrenze = 4_000;

	private const double hochpaßgrenze = 120;

	/// <summary>
	/// Segmentlänge für die Energiemessung der Stillestreichung, 20ms
	/// bei <see cref="abtastrate"/>.
	/// </summary>
	private const int segmentProben = 320;

	public static float[] Aufbereiten(float[] proben) {

		// Buffers shorter than 0.1 s (1600 samples) are returned unchanged and uncopied; this also
		// keeps Average from seeing an empty array.
		if (proben.Length < abtastrate / 10) {
			return proben;
		}
		// Work on a copy so the caller's samples stay untouched.
		var b = (float[])proben.Clone();
		// The mean is removed first so the filters do not start from a step.
		OffsetEntfernen(b);
		HochpaßFiltern(b, hochpaßgrenze);
		TiefpaßFiltern(b, tiefpaßgrenze);

		var gekürzt = StilleAnKanten(b);

		SkaliereAuf(gekürzt, peakZiel);
		return gekürzt;
	}

	private static void OffsetEntfernen(float[] b) {

		var mittlerer = b.Average();

		for (int i = 0; i < b.Length; i++) {
			b[i] -= mittlerer;
		}
	}

	/// <summary>
	/// Gleichung von
	/// <a href="https://webaudio.github.io/Audio-EQ-Cookbook/Audio-EQ-Cookbook.txt">Cookbooks</a>
	/// (Low-Pass/High-Pass, Q=1/sqrt(2)).
	/// </summary>
	private static void HochpaßFiltern(float[] b, double grenzfrequenz) {
		Biquad(b, grenzfrequenz, hochpaß: true);
	}

	private static void TiefpaßFiltern(float[] b, double grenzfrequenz) {
		Biquad(b, grenzfrequenz, hochpaß: false);
	}

	private static void Biquad(
		float[] b,
		double grenzfrequenz,
		bool hochpaß
	) {

		double w0 = 2 * Math.PI * grenzfrequenz / abtastrate;
		double cos = Math.Cos(w0);
		// alpha = sin(w0) / (2Q) with Q = sqrt(0.5). At 4000 Hz, w0 = π/2, so cos = 0 and the
		// low-pass b0 = 0.5 / (1 + alpha).
		double alpha = Math.Sin(w0) / (2 * Math.Sqrt(0.5));

		double b0, b1, b2;

		if (hochpaß) {
			b0 = (1 + cos) / 2;
			b1 = -(1 + cos);
			b2 = (1 + cos) / 2;
		} else {
			b0 = (1 - cos) / 2;
			b1 = 1 - cos;
			b2 = (1 - cos) / 2;
		}

		double a0 = 1 + alpha;
		double a1 = -2 * cos;
		double a2 = 1 - alpha;

		// Normalising by a0 lets the loop run without a division per sample.
		b0 /= a0;
		b1 /= a0;
		b2 /= a0;
		a1 /= a0;
		a2 /= a0;

		// Direkte Form I, kausal.
		double x1 = 0;
		double x2 = 0;
		double y1 = 0;
		double y2 = 0;

		for (int i = 0; i < b.Length; i++) {
			double x = b[i];
			double y = b0 * x + b1 * x1 + b2 * x2 - a1 * y1 - a2 * y2;

			x2 = x1;
			x1 = x;
			y2 = y1;
			y1 = y;

			b[i] = (float)y;
		}
	}

	/// <summary>
	/// Schneidet Stille am Anfang und Ende weg. Segmente, deren Energie unter
	/// 10 % des lautesten Segments liegt, gelten als Stille; um die Sprache
	/// bleibt ein Rand von 250ms stehen. Wäre das Ergebnis kürzer als eine
	/// halbe Sekunde oder gibt es weniger als fünf Segmente, bleibt der Puffer
	/// unverändert.
	/// </summary>
	private static float[] StilleAnKanten(float[] b) {

		var energien = SegmentEnergien(b, segmentProben);

		if (energien.Length == 0) {
			return b;
		}

		// 4000 samples are 250 ms of margin at 16 kHz.
		const int randMin = 4_000;

		// A segment counts as speech when its RMS reaches 10 % of the loudest segment.
		var schwelle = energien.Max() * 0.1;

		var erster = Array.FindIndex(energien, w => w >= schwelle);
		var letzter = Array.FindLastIndex(energien, w => w >= schwelle);

		if (erster < 0) {
			return b;
		}

		// The margin is clamped to the buffer on both sides.
		var von = Math.Max(0, erster * segmentProben - randMin);
		var bis = Math.Min(b.Length, (letzter + 1) * segmentProben + randMin);

		// The trim is applied only if at least 8000 samples (0.5 s) remain.
		if (bis - von >= abtastrate / 2) {
			return b[von..bis];
		}
		return b;
	}

	private static double[] SegmentEnergien(float[] b, int segmentlänge) {

		int anzahl = b.Length / segmentlänge;

		// With fewer than five 20 ms segments (under 1600 samples) no trimming is attempted.
		if (anzahl < 5) {
			return Array.Empty<double>();
		}

		var ergebnis = new double[anzahl];
		for (int i = 0; i < anzahl; i++) {
			double s = 0;
			for (int j = i * segmentlänge; j < (i + 1) * segmentlänge; j++) {
				s += b[j] * b[j];
			}
			ergebnis[i] = Math.Sqrt(s / segmentlänge);
		}

		return ergebnis;
	}

	private static void SkaliereAuf(float[] b, float ziel) {

		float peak = 0;

		foreach (var v in b) {
			peak = Math.Max(peak, Math.Abs(v));
		}

		// A near-silent buffer (peak below 0.002) is not amplified, so noise is not raised.
		if (peak < rauschenschwelle) {
			return;
		}

		// Gain is capped at 20: a peak of 0.01 would need 80, so it ends at 0.2 instead of 0.8.
		var verstärkung = Math.Min(
			maximaleVerstärkung,
			ziel / peak
		);

		for (int i = 0; i < b.Length; i++) {
			// Clamping keeps samples within -1..1.
			b[i] = Math.Clamp(b[i] * verstärkung, -1, 1);
		}
	}
}
