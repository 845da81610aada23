/*
 * Holds a fixed table of English and German texts and serves them in whichever language is
 * currently selected on one shared instance. A static dictionary maps each key to its pair of
 * texts and is built once when the type is first used. The indexer on Current picks the column
 * that matches the language field and falls back to the key itself. Changing Language, directly or
 * through IsGerman, stores the value and raises PropertyChanged three times so observers re-read
 * their texts. Fill formats a looked-up text with arguments, Pick chooses between two given
 * strings without the table, and All lists every table entry.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolsaRen.Core;

/// <summary>
/// Laufzeit-Übersetzungstabelle: jeder UI-Text hat ein Schlüssel-ID, je Sprache
/// (Englisch/Deutsch) ein Text. Die aktive Sprache steuert, was gerendert wird.
/// </summary>
public sealed class Texts : INotifyPropertyChanged
{
    /// <summary>
    /// The single shared instance. The private constructor stops other code from creating more, so
    /// every language switch and every lookup through the indexer runs on this object, and Fill
    /// reads from it as well. Static initializers run in textual order, so this object is built
    /// before _entries is filled. That only works because the constructor is empty: a constructor
    /// that touched _entries would see null. The getter-only property can never be reassigned, so
    /// handlers attached to PropertyChanged stay attached for as long as the type is loaded.
    /// </summary>
    public static Texts Current { get; } = new();

    /// <summary>
    /// Maps each key to its English and German text, compared with StringComparer.Ordinal, so keys
    /// match only on the exact, case-sensitive sequence of characters, with no culture rules. Rows
    /// go in through the indexer setter, not Add, so if two rows produce an equal key the later row
    /// replaces the earlier one instead of throwing. Every key and text comes from accessor calls
    /// made once during static initialization. If any of those calls throws, the type initializer
    /// fails and every later use of Texts throws TypeInitializationException. Nothing shown writes
    /// to the table afterwards, so its contents stay fixed.
    /// </summary>
    private static readonly Dictionary<string, (string English, string German)> _entries = new(StringComparer.Ordinal)
    {
        [Phrases.PatternStrings.Eu()] = new(Phrases.PatternStrings.EV(), Phrases.PatternStrings.Ev()),
        [Phrases.PatternStrings.EW()] = new(Phrases.PatternStrings.Ew(), Phrases.PatternStrings.EW()),
        [Phrases.PatternStrings.EX()] = new(Phrases.PatternStrings.Ex(), Phrases.PatternStrings.EY()),
        [Phrases.PatternStrings.Ey()] = new(Phrases.PatternStrings.EZ(), Phrases.PatternStrings.Ez()),
        [Phrases.PatternStrings.eA()] = new(Phrases.PatternStrings.ea(), Phrases.PatternStrings.eB()),
        [Phrases.PatternStrings.eb()] = new(Phrases.PatternStrings.eC(), Phrases.PatternStrings.ec()),
        [Phrases.PatternStrings.eD()] = new(Phrases.PatternStrings.ed(), Phrases.PatternStrings.eE()),
        [Phrases.PatternStrings.ee()] = new(Phrases.PatternStrings.eF(), Phrases.PatternStrings.ee()),
        [Phrases.PatternStrings.ef()] = new(Phrases.PatternStrings.eG(), Phrases.PatternStrings.ef()),
        [Phrases.PatternStrings.eg()] = new(Phrases.PatternStrings.eH(), Phrases.PatternStrings.eh()),
        [Phrases.PatternStrings.eI()] = new(Phrases.PatternStrings.ei(), Phrases.PatternStrings.eJ()),
        [Phrases.PatternStrings.ej()] = new(Phrases.PatternStrings.eK(), Phrases.PatternStrings.ek()),
        [Phrases.PatternStrings.eL()] = new(Phrases.PatternStrings.el(), Phrases.PatternStrings.eL()),
        [Phrases.PatternStrings.eM()] = new(Phrases.PatternStrings.em(), Phrases.PatternStrings.eN()),
        [Phrases.PatternStrings.en()] = new(Phrases.PatternStrings.eO(), Phrases.PatternStrings.eo()),
        [Phrases.PatternStrings.eP()] = new(Phrases.PatternStrings.ep(), Phrases.PatternStrings.eQ()),
        [Phrases.PatternStrings.eq()] = new(Phrases.PatternStrings.eR(), Phrases.PatternStrings.ar()),
        [Phrases.PatternStrings.er()] = new(Phrases.PatternStrings.aP(), Phrases.PatternStrings.eS()),
        [Phrases.PatternStrings.es()] = new(Phrases.PatternStrings.eT(), Phrases.PatternStrings.et()),
        [Phrases.PatternStrings.eU()] = new(Phrases.PatternStrings.eu(), Phrases.PatternStrings.eV()),
        [Phrases.PatternStrings.ev()] = new(Phrases.PatternStrings.eW(), Phrases.PatternStrings.ew()),
        [Phrases.PatternStrings.eX()] = new(Phrases.PatternStrings.ex(), Phrases.PatternStrings.eY()),
        [Phrases.PatternStrings.ey()] = new(Phrases.PatternStrings.eZ(), Phrases.PatternStrings.ez()),
        [Phrases.PatternStrings.FA()] = new(Phrases.PatternStrings.Fa(), Phrases.PatternStrings.FB()),
        [Phrases.PatternStrings.Fb()] = new(Phrases.PatternStrings.FC(), Phrases.PatternStrings.Fc()),
        [Phrases.PatternStrings.FD()] = new(Phrases.PatternStrings.Fd(), Phrases.PatternStrings.FE()),
        [Phrases.PatternStrings.Fe()] = new(Phrases.PatternStrings.FF(), Phrases.PatternStrings.Ff()),
        [Phrases.PatternStrings.FG()] = new(Phrases.PatternStrings.Fg(), Phrases.PatternStrings.FH()),
        [Phrases.PatternStrings.Fh()] = new(Phrases.PatternStrings.FI(), Phrases.PatternStrings.Fh()),
        [Phrases.PatternStrings.Fi()] = new(Phrases.PatternStrings.FJ(), Phrases.PatternStrings.Fj()),
        [Phrases.PatternStrings.FK()] = new(Phrases.PatternStrings.Fk(), Phrases.PatternStrings.FL()),
        [Phrases.PatternStrings.Fl()] = new(Phrases.PatternStrings.FM(), Phrases.PatternStrings.Fl()),
        [Phrases.PatternStrings.Fm()] = new(Phrases.PatternStrings.FN(), Phrases.PatternStrings.Fn()),
        [Phrases.PatternStrings.FO()] = new(Phrases.PatternStrings.Fo(), Phrases.PatternStrings.FO()),
        [Phrases.PatternStrings.FP()] = new(Phrases.PatternStrings.Fp(), Phrases.PatternStrings.FQ()),
        [Phrases.PatternStrings.Fq()] = new(Phrases.PatternStrings.FR(), Phrases.PatternStrings.Fr()),
        [Phrases.PatternStrings.FS()] = new(Phrases.PatternStrings.Fs(), Phrases.PatternStrings.FT()),
        [Phrases.PatternStrings.Ft()] = new(Phrases.PatternStrings.FU(), Phrases.PatternStrings.Fu()),
        [Phrases.PatternStrings.FV()] = new(Phrases.PatternStrings.Fv(), Phrases.PatternStrings.FW()),
        [Phrases.PatternStrings.Fw()] = new(Phrases.PatternStrings.FX(), Phrases.PatternStrings.Fx()),
        [Phrases.PatternStrings.FY()] = new(Phrases.PatternStrings.Fy(), Phrases.PatternStrings.FZ()),
        [Phrases.PatternStrings.Fz()] = new(Phrases.PatternStrings.fA(), Phrases.PatternStrings.fa()),
        [Phrases.PatternStrings.fB()] = new(Phrases.PatternStrings.fb(), Phrases.PatternStrings.fC()),
        [Phrases.PatternStrings.fc()] = new(Phrases.PatternStrings.fD(), Phrases.PatternStrings.fc()),
        [Phrases.PatternStrings.fd()] = new(Phrases.PatternStrings.fE(), Phrases.PatternStrings.fe()),
        [Phrases.PatternStrings.fF()] = new(Phrases.PatternStrings.ff(), Phrases.PatternStrings.fG()),
        [Phrases.PatternStrings.fg()] = new(Phrases.PatternStrings.Et(), Phrases.PatternStrings.fg()),
        [Phrases.PatternStrings.fH()] = new(Phrases.PatternStrings.fh(), Phrases.PatternStrings.fI()),
        [Phrases.PatternStrings.fi()] = new(Phrases.PatternStrings.fJ(), Phrases.PatternStrings.fJ()),
        [Phrases.PatternStrings.fj()] = new(Phrases.PatternStrings.fK(), Phrases.PatternStrings.fk()),
        [Phrases.PatternStrings.fL()] = new(Phrases.PatternStrings.fl(), Phrases.PatternStrings.fM()),
        [Phrases.PatternStrings.fm()] = new(Phrases.PatternStrings.fN(), Phrases.PatternStrings.fn()),
        [Phrases.PatternStrings.fO()] = new(Phrases.PatternStrings.fo(), Phrases.PatternStrings.fP()),
        [Phrases.PatternStrings.fp()] = new(Phrases.PatternStrings.fQ(), Phrases.PatternStrings.fq()),
        [Phrases.PatternStrings.fR()] = new(Phrases.PatternStrings.fr(), Phrases.PatternStrings.fS()),
        [Phrases.PatternStrings.fs()] = new(Phrases.PatternStrings.fT(), Phrases.PatternStrings.ft()),
        [Phrases.PatternStrings.fU()] = new(Phrases.PatternStrings.fu(), Phrases.PatternStrings.fV()),
        [Phrases.PatternStrings.fv()] = new(Phrases.PatternStrings.fW(), Phrases.PatternStrings.fw()),
        [Phrases.PatternStrings.fX()] = new(Phrases.PatternStrings.fx(), Phrases.PatternStrings.fY()),
        [Phrases.PatternStrings.fy()] = new(Phrases.PatternStrings.fZ(), Phrases.PatternStrings.fz()),
        [Phrases.PatternStrings.GA()] = new(Phrases.PatternStrings.Ga(), Phrases.PatternStrings.GB()),
        [Phrases.PatternStrings.Gb()] = new(Phrases.PatternStrings.GC(), Phrases.PatternStrings.Gc()),
        [Phrases.PatternStrings.GD()] = new(Phrases.PatternStrings.Gd(), Phrases.PatternStrings.GE()),
        [Phrases.PatternStrings.Ge()] = new(Phrases.PatternStrings.GF(), Phrases.PatternStrings.Gf()),
        [Phrases.PatternStrings.GG()] = new(Phrases.PatternStrings.Gg(), Phrases.PatternStrings.GH()),
        [Phrases.PatternStrings.Gh()] = new(Phrases.PatternStrings.GI(), Phrases.PatternStrings.Gi()),
        [Phrases.PatternStrings.GJ()] = new(Phrases.PatternStrings.Gj(), Phrases.PatternStrings.GK()),
        [Phrases.PatternStrings.Gk()] = new(Phrases.PatternStrings.GL(), Phrases.PatternStrings.Gl()),
        [Phrases.PatternStrings.GM()] = new(Phrases.PatternStrings.Gm(), Phrases.PatternStrings.GN()),
        [Phrases.PatternStrings.Gn()] = new(Phrases.PatternStrings.GO(), Phrases.PatternStrings.Go()),
        [Phrases.PatternStrings.GP()] = new(Phrases.PatternStrings.Gp(), Phrases.PatternStrings.GQ()),
        [Phrases.PatternStrings.Gq()] = new(Phrases.PatternStrings.GR(), Phrases.PatternStrings.Gr()),
        [Phrases.PatternStrings.GS()] = new(Phrases.PatternStrings.Gs(), Phrases.PatternStrings.GT()),
        [Phrases.PatternStrings.Gt()] = new(Phrases.PatternStrings.GU(), Phrases.PatternStrings.Gu()),
        [Phrases.PatternStrings.GV()] = new(Phrases.PatternStrings.Gv(), Phrases.PatternStrings.GW()),
        [Phrases.PatternStrings.Gw()] = new(Phrases.PatternStrings.GX(), Phrases.PatternStrings.Gx()),
        [Phrases.PatternStrings.GY()] = new(Phrases.PatternStrings.Gy(), Phrases.PatternStrings.GZ()),
        [Phrases.PatternStrings.Gz()] = new(Phrases.PatternStrings.gA(), Phrases.PatternStrings.ga()),
        [Phrases.PatternStrings.gB()] = new(Phrases.PatternStrings.gb(), Phrases.PatternStrings.gC()),
        [Phrases.PatternStrings.gc()] = new(Phrases.PatternStrings.gD(), Phrases.PatternStrings.gd()),
        [Phrases.PatternStrings.gE()] = new(Phrases.PatternStrings.ge(), Phrases.PatternStrings.gF()),
        [Phrases.PatternStrings.gf()] = new(Phrases.PatternStrings.gG(), Phrases.PatternStrings.gg()),
        [Phrases.PatternStrings.gH()] = new(Phrases.PatternStrings.gh(), Phrases.PatternStrings.gh()),
        [Phrases.PatternStrings.gI()] = new(Phrases.PatternStrings.gi(), Phrases.PatternStrings.FA()),
        [Phrases.PatternStrings.gJ()] = new(Phrases.PatternStrings.gj(), Phrases.PatternStrings.gK()),
        [Phrases.PatternStrings.gk()] = new(Phrases.PatternStrings.gL(), Phrases.PatternStrings.gl()),
        [Phrases.PatternStrings.gM()] = new(Phrases.PatternStrings.gm(), Phrases.PatternStrings.gN()),
        [Phrases.PatternStrings.gn()] = new(Phrases.PatternStrings.gO(), Phrases.PatternStrings.go()),
        [Phrases.PatternStrings.gP()] = new(Phrases.PatternStrings.gp(), Phrases.PatternStrings.gQ()),
        [Phrases.PatternStrings.gq()] = new(Phrases.PatternStrings.fT(), Phrases.PatternStrings.ft()),
        [Phrases.PatternStrings.gR()] = new(Phrases.PatternStrings.gr(), Phrases.PatternStrings.gr()),
        [Phrases.PatternStrings.gS()] = new(Phrases.PatternStrings.gs(), Phrases.PatternStrings.gT()),
        [Phrases.PatternStrings.gt()] = new(Phrases.PatternStrings.gU(), Phrases.PatternStrings.gu()),
        [Phrases.PatternStrings.gV()] = new(Phrases.PatternStrings.gv(), Phrases.PatternStrings.gW()),
        [Phrases.PatternStrings.gw()] = new(Phrases.PatternStrings.gX(), Phrases.PatternStrings.gx()),
        [Phrases.PatternStrings.gY()] = new(Phrases.PatternStrings.gy(), Phrases.PatternStrings.gZ()),
        [Phrases.PatternStrings.gz()] = new(Phrases.PatternStrings.HA(), Phrases.PatternStrings.Ha()),
        [Phrases.PatternStrings.HB()] = new(Phrases.PatternStrings.Hb(), Phrases.PatternStrings.HC()),
        [Phrases.PatternStrings.Hc()] = new(Phrases.PatternStrings.HD(), Phrases.PatternStrings.Hd()),
        [Phrases.PatternStrings.HE()] = new(Phrases.PatternStrings.He(), Phrases.PatternStrings.HF()),
        [Phrases.PatternStrings.Hf()] = new(Phrases.PatternStrings.HG(), Phrases.PatternStrings.Hg()),
        [Phrases.PatternStrings.HH()] = new(Phrases.PatternStrings.Hh(), Phrases.PatternStrings.HI()),
        [Phrases.PatternStrings.Hi()] = new(Phrases.PatternStrings.HJ(), Phrases.PatternStrings.Hj()),
        [Phrases.PatternStrings.HK()] = new(Phrases.PatternStrings.Hk(), Phrases.PatternStrings.HL()),
        [Phrases.PatternStrings.Hl()] = new(Phrases.PatternStrings.HM(), Phrases.PatternStrings.Hl()),
        [Phrases.PatternStrings.Hm()] = new(Phrases.PatternStrings.HN(), Phrases.PatternStrings.Hn()),
        [Phrases.PatternStrings.HO()] = new(Phrases.PatternStrings.Ho(), Phrases.PatternStrings.HP()),
        [Phrases.PatternStrings.Hp()] = new(Phrases.PatternStrings.HQ(), Phrases.PatternStrings.Hp()),
        [Phrases.PatternStrings.Hq()] = new(Phrases.PatternStrings.HR(), Phrases.PatternStrings.Hq()),
        [Phrases.PatternStrings.Hr()] = new(Phrases.PatternStrings.HS(), Phrases.PatternStrings.Hs()),
        [Phrases.PatternStrings.HT()] = new(Phrases.PatternStrings.Ht(), Phrases.PatternStrings.HU()),
        [Phrases.PatternStrings.Hu()] = new(Phrases.PatternStrings.HV(), Phrases.PatternStrings.Hv()),
        [Phrases.PatternStrings.HW()] = new(Phrases.PatternStrings.Hw(), Phrases.PatternStrings.HX()),
        [Phrases.PatternStrings.Hx()] = new(Phrases.PatternStrings.HY(), Phrases.PatternStrings.Hy()),
        [Phrases.PatternStrings.HZ()] = new(Phrases.PatternStrings.Hz(), Phrases.PatternStrings.hA()),
        [Phrases.PatternStrings.ha()] = new(Phrases.PatternStrings.hB(), Phrases.PatternStrings.hb()),
        [Phrases.PatternStrings.hC()] = new(Phrases.PatternStrings.hc(), Phrases.PatternStrings.hD()),
        [Phrases.PatternStrings.hd()] = new(Phrases.PatternStrings.hE(), Phrases.PatternStrings.he()),
        [Phrases.PatternStrings.hF()] = new(Phrases.PatternStrings.hf(), Phrases.PatternStrings.hG()),
        [Phrases.PatternStrings.hg()] = new(Phrases.PatternStrings.hH(), Phrases.PatternStrings.hh()),
        [Phrases.PatternStrings.hI()] = new(Phrases.PatternStrings.hi(), Phrases.PatternStrings.hJ()),
        [Phrases.PatternStrings.hj()] = new(Phrases.PatternStrings.hK(), Phrases.PatternStrings.hk()),
        [Phrases.PatternStrings.hL()] = new(Phrases.PatternStrings.hl(), Phrases.PatternStrings.hl()),
        [Phrases.PatternStrings.hM()] = new(Phrases.PatternStrings.hm(), Phrases.PatternStrings.hN()),
        [Phrases.PatternStrings.hn()] = new(Phrases.PatternStrings.hO(), Phrases.PatternStrings.hO()),
        [Phrases.PatternStrings.ho()] = new(Phrases.PatternStrings.hP(), Phrases.PatternStrings.hp()),
        [Phrases.PatternStrings.hQ()] = new(Phrases.PatternStrings.hq(), Phrases.PatternStrings.hR()),
        [Phrases.PatternStrings.hr()] = new(Phrases.PatternStrings.hS(), Phrases.PatternStrings.hs()),
        [Phrases.PatternStrings.hT()] = new(Phrases.PatternStrings.ht(), Phrases.PatternStrings.hU()),
        [Phrases.PatternStrings.hu()] = new(Phrases.PatternStrings.hV(), Phrases.PatternStrings.hv()),
        [Phrases.PatternStrings.hW()] = new(Phrases.PatternStrings.hw(), Phrases.PatternStrings.hX()),
        [Phrases.PatternStrings.hx()] = new(Phrases.PatternStrings.hY(), Phrases.PatternStrings.hy()),
        [Phrases.PatternStrings.hZ()] = new(Phrases.PatternStrings.hz(), Phrases.PatternStrings.IA()),
        [Phrases.PatternStrings.Ia()] = new(Phrases.PatternStrings.IB(), Phrases.PatternStrings.Ib()),
        [Phrases.PatternStrings.IC()] = new(Phrases.PatternStrings.Ic(), Phrases.PatternStrings.ID()),
        [Phrases.PatternStrings.Id()] = new(Phrases.PatternStrings.IE(), Phrases.PatternStrings.Ie()),
        [Phrases.PatternStrings.IF()] = new(Phrases.PatternStrings.If(), Phrases.PatternStrings.IG()),
        [Phrases.PatternStrings.Ig()] = new(Phrases.PatternStrings.IH(), Phrases.PatternStrings.Ih()),
        [Phrases.PatternStrings.II()] = new(Phrases.PatternStrings.Ii(), Phrases.PatternStrings.IJ()),
        [Phrases.PatternStrings.Ij()] = new(Phrases.PatternStrings.IK(), Phrases.PatternStrings.Ik()),
        [Phrases.PatternStrings.IL()] = new(Phrases.PatternStrings.Il(), Phrases.PatternStrings.IM()),
        [Phrases.PatternStrings.Im()] = new(Phrases.PatternStrings.IN(), Phrases.PatternStrings.In()),
        [Phrases.PatternStrings.IO()] = new(Phrases.PatternStrings.Io(), Phrases.PatternStrings.IP()),
        [Phrases.PatternStrings.Ip()] = new(Phrases.PatternStrings.IQ(), Phrases.PatternStrings.Iq()),
        [Phrases.PatternStrings.IR()] = new(Phrases.PatternStrings.Ir(), Phrases.PatternStrings.IS()),
        [Phrases.PatternStrings.Is()] = new(Phrases.PatternStrings.IT(), Phrases.PatternStrings.It()),
        [Phrases.PatternStrings.IU()] = new(Phrases.PatternStrings.Iu(), Phrases.PatternStrings.IV()),
        [Phrases.PatternStrings.Iv()] = new(Phrases.PatternStrings.IW(), Phrases.PatternStrings.Iw()),
        [Phrases.PatternStrings.IX()] = new(Phrases.PatternStrings.Ix(), Phrases.PatternStrings.IY()),
        [Phrases.PatternStrings.Iy()] = new(Phrases.PatternStrings.IZ(), Phrases.PatternStrings.Iz()),
        [Phrases.PatternStrings.iA()] = new(Phrases.PatternStrings.ia(), Phrases.PatternStrings.iB()),
        [Phrases.PatternStrings.ib()] = new(Phrases.PatternStrings.iC(), Phrases.PatternStrings.ic()),
        [Phrases.PatternStrings.iD()] = new(Phrases.PatternStrings.id(), Phrases.PatternStrings.iE()),
        [Phrases.PatternStrings.ie()] = new(Phrases.PatternStrings.iF(), Phrases.PatternStrings.@if()),
        [Phrases.PatternStrings.iG()] = new(Phrases.PatternStrings.ig(), Phrases.PatternStrings.iH()),
        [Phrases.PatternStrings.ih()] = new(Phrases.PatternStrings.iI(), Phrases.PatternStrings.ii()),
        [Phrases.PatternStrings.iJ()] = new(Phrases.PatternStrings.ij(), Phrases.PatternStrings.iK()),
        [Phrases.PatternStrings.ik()] = new(Phrases.PatternStrings.iL(), Phrases.PatternStrings.il()),
        [Phrases.PatternStrings.iM()] = new(Phrases.PatternStrings.im(), Phrases.PatternStrings.iN()),
        [Phrases.PatternStrings.@in()] = new(Phrases.PatternStrings.iO(), Phrases.PatternStrings.io()),
        [Phrases.PatternStrings.iP()] = new(Phrases.PatternStrings.ip(), Phrases.PatternStrings.iQ()),
        [Phrases.PatternStrings.iq()] = new(Phrases.PatternStrings.iR(), Phrases.PatternStrings.ir()),
        [Phrases.PatternStrings.iS()] = new(Phrases.PatternStrings.@is(), Phrases.PatternStrings.iT()),
        [Phrases.PatternStrings.it()] = new(Phrases.PatternStrings.iU(), Phrases.PatternStrings.iu()),
        [Phrases.PatternStrings.iV()] = new(Phrases.PatternStrings.iv(), Phrases.PatternStrings.iW()),
        [Phrases.PatternStrings.iw()] = new(Phrases.PatternStrings.iX(), Phrases.PatternStrings.ix()),
        [Phrases.PatternStrings.iY()] = new(Phrases.PatternStrings.iy(), Phrases.PatternStrings.iZ()),
        [Phrases.PatternStrings.iz()] = new(Phrases.PatternStrings.JA(), Phrases.PatternStrings.Ja()),
        [Phrases.PatternStrings.JB()] = new(Phrases.PatternStrings.Jb(), Phrases.PatternStrings.JC()),
        [Phrases.PatternStrings.Jc()] = new(Phrases.PatternStrings.JD(), Phrases.PatternStrings.Jd()),
        [Phrases.PatternStrings.JE()] = new(Phrases.PatternStrings.Je(), Phrases.PatternStrings.JF()),
        [Phrases.PatternStrings.Jf()] = new(Phrases.PatternStrings.JG(), Phrases.PatternStrings.Jg()),
        [Phrases.PatternStrings.JH()] = new(Phrases.PatternStrings.Jh(), Phrases.PatternStrings.JI()),
        [Phrases.PatternStrings.Ji()] = new(Phrases.PatternStrings.JJ(), Phrases.PatternStrings.Jj()),
        [Phrases.PatternStrings.JK()] = new(Phrases.PatternStrings.Jk(), Phrases.PatternStrings.JL()),
        [Phrases.PatternStrings.Jl()] = new(Phrases.PatternStrings.JM(), Phrases.PatternStrings.Jm()),
        [Phrases.PatternStrings.JN()] = new(Phrases.PatternStrings.Jn(), Phrases.PatternStrings.JO()),
        [Phrases.PatternStrings.Jo()] = new(Phrases.PatternStrings.JP(), Phrases.PatternStrings.Jp()),
        [Phrases.PatternStrings.JQ()] = new(Phrases.PatternStrings.Jq(), Phrases.PatternStrings.JR()),
        [Phrases.PatternStrings.Jr()] = new(Phrases.PatternStrings.JS(), Phrases.PatternStrings.Js()),
        [Phrases.PatternStrings.JT()] = new(Phrases.PatternStrings.Jt(), Phrases.PatternStrings.JU()),
        [Phrases.PatternStrings.Ju()] = new(Phrases.PatternStrings.JV(), Phrases.PatternStrings.Jv()),
        [Phrases.PatternStrings.JW()] = new(Phrases.PatternStrings.Jw(), Phrases.PatternStrings.JX()),
        [Phrases.PatternStrings.Jx()] = new(Phrases.PatternStrings.JY(), Phrases.PatternStrings.Jy()),
        [Phrases.PatternStrings.JZ()] = new(Phrases.PatternStrings.Jz(), Phrases.PatternStrings.jA()),
        [Phrases.PatternStrings.ja()] = new(Phrases.PatternStrings.jB(), Phrases.PatternStrings.jb()),
        [Phrases.PatternStrings.jC()] = new(Phrases.PatternStrings.jc(), Phrases.PatternStrings.jD()),
        [Phrases.PatternStrings.jd()] = new(Phrases.PatternStrings.jE(), Phrases.PatternStrings.je()),
        [Phrases.PatternStrings.jF()] = new(Phrases.PatternStrings.jf(), Phrases.PatternStrings.jG()),
        [Phrases.PatternStrings.jg()] = new(Phrases.PatternStrings.jH(), Phrases.PatternStrings.jh()),
        [Phrases.PatternStrings.jI()] = new(Phrases.PatternStrings.ji(), Phrases.PatternStrings.jJ()),
        [Phrases.PatternStrings.jj()] = new(Phrases.PatternStrings.jK(), Phrases.PatternStrings.jk()),
        [Phrases.PatternStrings.jL()] = new(Phrases.PatternStrings.jl(), Phrases.PatternStrings.jM()),
        [Phrases.PatternStrings.jm()] = new(Phrases.PatternStrings.jN(), Phrases.PatternStrings.jn()),
        [Phrases.PatternStrings.jO()] = new(Phrases.PatternStrings.jo(), Phrases.PatternStrings.jo()),
        [Phrases.PatternStrings.jP()] = new(Phrases.PatternStrings.jp(), Phrases.PatternStrings.jQ()),
        [Phrases.PatternStrings.jq()] = new(Phrases.PatternStrings.jR(), Phrases.PatternStrings.jr()),
        [Phrases.PatternStrings.jS()] = new(Phrases.PatternStrings.js(), Phrases.PatternStrings.jT()),
        [Phrases.PatternStrings.jt()] = new(Phrases.PatternStrings.jU(), Phrases.PatternStrings.ju()),
        [Phrases.PatternStrings.jV()] = new(Phrases.PatternStrings.jv(), Phrases.PatternStrings.jW()),
        [Phrases.PatternStrings.jw()] = new(Phrases.PatternStrings.jX(), Phrases.PatternStrings.jx()),
        [Phrases.PatternStrings.jY()] = new(Phrases.PatternStrings.jy(), Phrases.PatternStrings.jZ()),
        [Phrases.PatternStrings.jz()] = new(Phrases.PatternStrings.KA(), Phrases.PatternStrings.Ka()),
        [Phrases.PatternStrings.KB()] = new(Phrases.PatternStrings.Kb(), Phrases.PatternStrings.KC()),
        [Phrases.PatternStrings.Kc()] = new(Phrases.PatternStrings.KD(), Phrases.PatternStrings.Kd()),
        [Phrases.PatternStrings.KE()] = new(Phrases.PatternStrings.Ke(), Phrases.PatternStrings.KF()),
        [Phrases.PatternStrings.Kf()] = new(Phrases.PatternStrings.KG(), Phrases.PatternStrings.Kg()),
        [Phrases.PatternStrings.KH()] = new(Phrases.PatternStrings.jN(), Phrases.PatternStrings.jn()),
        [Phrases.PatternStrings.Kh()] = new(Phrases.PatternStrings.KI(), Phrases.PatternStrings.Ki()),
        [Phrases.PatternStrings.KJ()] = new(Phrases.PatternStrings.Kj(), Phrases.PatternStrings.KK()),
        [Phrases.PatternStrings.Kk()] = new(Phrases.PatternStrings.KL(), Phrases.PatternStrings.Kl()),
        [Phrases.PatternStrings.KM()] = new(Phrases.PatternStrings.Km(), Phrases.PatternStrings.KN()),
        [Phrases.PatternStrings.Kn()] = new(Phrases.PatternStrings.KO(), Phrases.PatternStrings.Ko()),
        [Phrases.PatternStrings.KP()] = new(Phrases.PatternStrings.Kp(), Phrases.PatternStrings.KQ()),
        [Phrases.PatternStrings.Kq()] = new(Phrases.PatternStrings.id(), Phrases.PatternStrings.iE()),
        [Phrases.PatternStrings.KR()] = new(Phrases.PatternStrings.Kr(), Phrases.PatternStrings.KS()),
        [Phrases.PatternStrings.Ks()] = new(Phrases.PatternStrings.KT(), Phrases.PatternStrings.Kt()),
        [Phrases.PatternStrings.KU()] = new(Phrases.PatternStrings.Ku(), Phrases.PatternStrings.KV()),
        [Phrases.PatternStrings.Kv()] = new(Phrases.PatternStrings.KW(), Phrases.PatternStrings.Kw()),
        [Phrases.PatternStrings.KX()] = new(Phrases.PatternStrings.Kx(), Phrases.PatternStrings.KY()),
        [Phrases.PatternStrings.Ky()] = new(Phrases.PatternStrings.KZ(), Phrases.PatternStrings.Kz()),
        [Phrases.PatternStrings.kA()] = new(Phrases.PatternStrings.ka(), Phrases.PatternStrings.kB()),
        [Phrases.PatternStrings.kb()] = new(Phrases.PatternStrings.kC(), Phrases.PatternStrings.kc()),
        [Phrases.PatternStrings.kD()] = new(Phrases.PatternStrings.kd(), Phrases.PatternStrings.kE()),
        [Phrases.PatternStrings.ke()] = new(Phrases.PatternStrings.kF(), Phrases.PatternStrings.kf()),
        [Phrases.PatternStrings.kG()] = new(Phrases.PatternStrings.Et(), Phrases.PatternStrings.fg()),
        [Phrases.PatternStrings.kg()] = new(Phrases.PatternStrings.kH(), Phrases.PatternStrings.kh()),
        [Phrases.PatternStrings.kI()] = new(Phrases.PatternStrings.ki(), Phrases.PatternStrings.kJ()),
        [Phrases.PatternStrings.kj()] = new(Phrases.PatternStrings.kK(), Phrases.PatternStrings.kk()),
        [Phrases.PatternStrings.kL()] = new(Phrases.PatternStrings.kl(), Phrases.PatternStrings.kM()),
        [Phrases.PatternStrings.km()] = new(Phrases.PatternStrings.kN(), Phrases.PatternStrings.kn()),
        [Phrases.PatternStrings.kO()] = new(Phrases.PatternStrings.ko(), Phrases.PatternStrings.kP()),
        [Phrases.PatternStrings.kp()] = new(Phrases.PatternStrings.kQ(), Phrases.PatternStrings.kq()),
        [Phrases.PatternStrings.kR()] = new(Phrases.PatternStrings.kr(), Phrases.PatternStrings.kS()),
        [Phrases.PatternStrings.ks()] = new(Phrases.PatternStrings.kT(), Phrases.PatternStrings.kt()),
        [Phrases.PatternStrings.kU()] = new(Phrases.PatternStrings.ig(), Phrases.PatternStrings.iH()),
        [Phrases.PatternStrings.ku()] = new(Phrases.PatternStrings.kV(), Phrases.PatternStrings.kv()),
        [Phrases.PatternStrings.kW()] = new(Phrases.PatternStrings.kw(), Phrases.PatternStrings.kX()),
        [Phrases.PatternStrings.kx()] = new(Phrases.PatternStrings.kY(), Phrases.PatternStrings.ky()),
        [Phrases.PatternStrings.kZ()] = new(Phrases.PatternStrings.kz(), Phrases.PatternStrings.LA()),
        [Phrases.PatternStrings.La()] = new(Phrases.PatternStrings.LB(), Phrases.PatternStrings.Lb()),
        [Phrases.PatternStrings.LC()] = new(Phrases.PatternStrings.Lc(), Phrases.PatternStrings.LD()),
        [Phrases.PatternStrings.Ld()] = new(Phrases.PatternStrings.LE(), Phrases.PatternStrings.Le()),
        [Phrases.PatternStrings.LF()] = new(Phrases.PatternStrings.Lf(), Phrases.PatternStrings.LG()),
        [Phrases.PatternStrings.Lg()] = new(Phrases.PatternStrings.LH(), Phrases.PatternStrings.Lh()),
        [Phrases.PatternStrings.LI()] = new(Phrases.PatternStrings.Li(), Phrases.PatternStrings.LJ()),
        [Phrases.PatternStrings.Lj()] = new(Phrases.PatternStrings.LK(), Phrases.PatternStrings.Lk()),
        [Phrases.PatternStrings.LL()] = new(Phrases.PatternStrings.Ll(), Phrases.PatternStrings.LM()),
        [Phrases.PatternStrings.Lm()] = new(Phrases.PatternStrings.LN(), Phrases.PatternStrings.Ln()),
        [Phrases.PatternStrings.LO()] = new(Phrases.PatternStrings.Lo(), Phrases.PatternStrings.LP()),
        [Phrases.PatternStrings.Lp()] = new(Phrases.PatternStrings.LQ(), Phrases.PatternStrings.Lq()),
        [Phrases.PatternStrings.LR()] = new(Phrases.PatternStrings.Lr(), Phrases.PatternStrings.LS()),
        [Phrases.PatternStrings.Ls()] = new(Phrases.PatternStrings.LT(), Phrases.PatternStrings.Lt()),
        [Phrases.PatternStrings.LU()] = new(Phrases.PatternStrings.Lu(), Phrases.PatternStrings.LV()),
        [Phrases.PatternStrings.Lv()] = new(Phrases.PatternStrings.LW(), Phrases.PatternStrings.Lw()),
        [Phrases.PatternStrings.LX()] = new(Phrases.PatternStrings.Lx(), Phrases.PatternStrings.LY()),
        [Phrases.PatternStrings.Ly()] = new(Phrases.PatternStrings.LZ(), Phrases.PatternStrings.Lz()),
        [Phrases.PatternStrings.lA()] = new(Phrases.PatternStrings.la(), Phrases.PatternStrings.lB()),
        [Phrases.PatternStrings.lb()] = new(Phrases.PatternStrings.lC(), Phrases.PatternStrings.lc()),
        [Phrases.PatternStrings.lD()] = new(Phrases.PatternStrings.ld(), Phrases.PatternStrings.lE()),
        [Phrases.PatternStrings.le()] = new(Phrases.PatternStrings.lF(), Phrases.PatternStrings.lf()),
        [Phrases.PatternStrings.lG()] = new(Phrases.PatternStrings.lg(), Phrases.PatternStrings.lH()),
        [Phrases.PatternStrings.lh()] = new(Phrases.PatternStrings.lI(), Phrases.PatternStrings.li()),
        [Phrases.PatternStrings.lJ()] = new(Phrases.PatternStrings.lj(), Phrases.PatternStrings.lK()),
        [Phrases.PatternStrings.lk()] = new(Phrases.PatternStrings.lL(), Phrases.PatternStrings.ll()),
        [Phrases.PatternStrings.lM()] = new(Phrases.PatternStrings.lM(), Phrases.PatternStrings.lM()),
        [Phrases.PatternStrings.lm()] = new(Phrases.PatternStrings.lN(), Phrases.PatternStrings.ln()),
        [Phrases.PatternStrings.lO()] = new(Phrases.PatternStrings.lo(), Phrases.PatternStrings.lP()),
        [Phrases.PatternStrings.lp()] = new(Phrases.PatternStrings.lQ(), Phrases.PatternStrings.lq()),
        [Phrases.PatternStrings.lR()] = new(Phrases.PatternStrings.lr(), Phrases.PatternStrings.lS()),
        [Phrases.PatternStrings.ls()] = new(Phrases.PatternStrings.lT(), Phrases.PatternStrings.lt()),
        [Phrases.PatternStrings.lU()] = new(Phrases.PatternStrings.lu(), Phrases.PatternStrings.lV()),
        [Phrases.PatternStrings.lv()] = new(Phrases.PatternStrings.lW(), Phrases.PatternStrings.lv()),
        [Phrases.PatternStrings.lw()] = new(Phrases.PatternStrings.lX(), Phrases.PatternStrings.lx()),
        [Phrases.PatternStrings.lY()] = new(Phrases.PatternStrings.ly(), Phrases.PatternStrings.lZ()),
        [Phrases.PatternStrings.lz()] = new(Phrases.PatternStrings.MA(), Phrases.PatternStrings.Ma()),
        [Phrases.PatternStrings.MB()] = new(Phrases.PatternStrings.Mb(), Phrases.PatternStrings.MC()),
        [Phrases.PatternStrings.Mc()] = new(Phrases.PatternStrings.MD(), Phrases.PatternStrings.Md()),
        [Phrases.PatternStrings.ME()] = new(Phrases.PatternStrings.Me(), Phrases.PatternStrings.MF()),
        [Phrases.PatternStrings.Mf()] = new(Phrases.PatternStrings.MG(), Phrases.PatternStrings.Mg()),
        [Phrases.PatternStrings.MH()] = new(Phrases.PatternStrings.Mh(), Phrases.PatternStrings.MI()),
        [Phrases.PatternStrings.Mi()] = new(Phrases.PatternStrings.MJ(), Phrases.PatternStrings.Mj()),
        [Phrases.PatternStrings.MK()] = new(Phrases.PatternStrings.Mk(), Phrases.PatternStrings.ML()),
        [Phrases.PatternStrings.Ml()] = new(Phrases.PatternStrings.MM(), Phrases.PatternStrings.Mm()),
        [Phrases.PatternStrings.MN()] = new(Phrases.PatternStrings.Mn(), Phrases.PatternStrings.MO()),
        [Phrases.PatternStrings.Mo()] = new(Phrases.PatternStrings.MP(), Phrases.PatternStrings.Mo()),
        [Phrases.PatternStrings.Mp()] = new(Phrases.PatternStrings.MQ(), Phrases.PatternStrings.Mq()),
        [Phrases.PatternStrings.MR()] = new(Phrases.PatternStrings.Mr(), Phrases.PatternStrings.MS()),
        [Phrases.PatternStrings.Ms()] = new(Phrases.PatternStrings.MT(), Phrases.PatternStrings.Mt()),
        [Phrases.PatternStrings.MU()] = new(Phrases.PatternStrings.Mu(), Phrases.PatternStrings.MV()),
        [Phrases.PatternStrings.Mv()] = new(Phrases.PatternStrings.MW(), Phrases.PatternStrings.Mw()),
        [Phrases.PatternStrings.MX()] = new(Phrases.PatternStrings.Mx(), Phrases.PatternStrings.MY()),
        [Phrases.PatternStrings.My()] = new(Phrases.PatternStrings.MZ(), Phrases.PatternStrings.Mz()),
        [Phrases.PatternStrings.mA()] = new(Phrases.PatternStrings.ma(), Phrases.PatternStrings.ma()),
        [Phrases.PatternStrings.mB()] = new(Phrases.PatternStrings.mb(), Phrases.PatternStrings.mC()),
        [Phrases.PatternStrings.mc()] = new(Phrases.PatternStrings.mD(), Phrases.PatternStrings.md()),
        [Phrases.PatternStrings.mE()] = new(Phrases.PatternStrings.ly(), Phrases.PatternStrings.lZ()),
        [Phrases.PatternStrings.me()] = new(Phrases.PatternStrings.mF(), Phrases.PatternStrings.mf()),
        [Phrases.PatternStrings.mG()] = new(Phrases.PatternStrings.mg(), Phrases.PatternStrings.mH()),
        [Phrases.PatternStrings.mh()] = new(Phrases.PatternStrings.mI(), Phrases.PatternStrings.mi()),
        [Phrases.PatternStrings.mJ()] = new(Phrases.PatternStrings.mj(), Phrases.PatternStrings.mK()),
        [Phrases.PatternStrings.mk()] = new(Phrases.PatternStrings.mL(), Phrases.PatternStrings.ml()),
        [Phrases.PatternStrings.mM()] = new(Phrases.PatternStrings.mm(), Phrases.PatternStrings.mN()),
        [Phrases.PatternStrings.mn()] = new(Phrases.PatternStrings.mO(), Phrases.PatternStrings.mo()),
        [Phrases.PatternStrings.HT()] = new(Phrases.PatternStrings.mP(), Phrases.PatternStrings.HU()),
        [Phrases.PatternStrings.mp()] = new(Phrases.PatternStrings.mQ(), Phrases.PatternStrings.mq()),
        [Phrases.PatternStrings.mR()] = new(Phrases.PatternStrings.mr(), Phrases.PatternStrings.mS()),
        [Phrases.PatternStrings.ms()] = new(Phrases.PatternStrings.mT(), Phrases.PatternStrings.mt()),
        [Phrases.PatternStrings.mU()] = new(Phrases.PatternStrings.mu(), Phrases.PatternStrings.mV()),
        [Phrases.PatternStrings.mv()] = new(Phrases.PatternStrings.mW(), Phrases.PatternStrings.mw()),
        [Phrases.PatternStrings.mX()] = new(Phrases.PatternStrings.mx(), Phrases.PatternStrings.mY()),
        [Phrases.PatternStrings.my()] = new(Phrases.PatternStrings.mZ(), Phrases.PatternStrings.mz()),
        [Phrases.PatternStrings.NA()] = new(Phrases.PatternStrings.Na(), Phrases.PatternStrings.NA()),
        [Phrases.PatternStrings.NB()] = new(Phrases.PatternStrings.Nb(), Phrases.PatternStrings.NC()),
        [Phrases.PatternStrings.Nc()] = new(Phrases.PatternStrings.ND(), Phrases.PatternStrings.Nd()),
        [Phrases.PatternStrings.NE()] = new(Phrases.PatternStrings.Ne(), Phrases.PatternStrings.NF()),
        [Phrases.PatternStrings.Nf()] = new(Phrases.PatternStrings.NG(), Phrases.PatternStrings.Ng()),
        [Phrases.PatternStrings.NH()] = new(Phrases.PatternStrings.Nh(), Phrases.PatternStrings.NI()),
        [Phrases.PatternStrings.Ni()] = new(Phrases.PatternStrings.NJ(), Phrases.PatternStrings.Nj()),
        [Phrases.PatternStrings.NK()] = new(Phrases.PatternStrings.Nk(), Phrases.PatternStrings.NL()),
        [Phrases.PatternStrings.Nl()] = new(Phrases.PatternStrings.NM(), Phrases.PatternStrings.Nm()),
        [Phrases.PatternStrings.NN()] = new(Phrases.PatternStrings.Nn(), Phrases.PatternStrings.NO()),
        [Phrases.PatternStrings.No()] = new(Phrases.PatternStrings.NP(), Phrases.PatternStrings.Np()),
        [Phrases.PatternStrings.NQ()] = new(Phrases.PatternStrings.Hk(), Phrases.PatternStrings.NQ()),
        [Phrases.PatternStrings.Nq()] = new(Phrases.PatternStrings.NR(), Phrases.PatternStrings.Nq()),
        [Phrases.PatternStrings.Nr()] = new(Phrases.PatternStrings.NS(), Phrases.PatternStrings.Ns()),
        [Phrases.PatternStrings.NT()] = new(Phrases.PatternStrings.Nt(), Phrases.PatternStrings.NU()),
        [Phrases.PatternStrings.Nu()] = new(Phrases.PatternStrings.NV(), Phrases.PatternStrings.Nv()),
        [Phrases.PatternStrings.NW()] = new(Phrases.PatternStrings.Nw(), Phrases.PatternStrings.NX()),
        [Phrases.PatternStrings.Nx()] = new(Phrases.PatternStrings.NY(), Phrases.PatternStrings.Ny()),
        [Phrases.PatternStrings.NZ()] = new(Phrases.PatternStrings.Nz(), Phrases.PatternStrings.nA()),
        [Phrases.PatternStrings.na()] = new(Phrases.PatternStrings.nB(), Phrases.PatternStrings.nb()),
        [Phrases.PatternStrings.nC()] = new(Phrases.PatternStrings.nc(), Phrases.PatternStrings.nc()),
        [Phrases.PatternStrings.nD()] = new(Phrases.PatternStrings.nd(), Phrases.PatternStrings.nd()),
        [Phrases.PatternStrings.nE()] = new(Phrases.PatternStrings.ne(), Phrases.PatternStrings.nF()),
        [Phrases.PatternStrings.nf()] = new(Phrases.PatternStrings.nG(), Phrases.PatternStrings.nG()),
        [Phrases.PatternStrings.ng()] = new(Phrases.PatternStrings.nH(), Phrases.PatternStrings.nh()),
        [Phrases.PatternStrings.nI()] = new(Phrases.PatternStrings.ni(), Phrases.PatternStrings.nJ()),
        [Phrases.PatternStrings.nj()] = new(Phrases.PatternStrings.nK(), Phrases.PatternStrings.nk()),
        [Phrases.PatternStrings.nL()] = new(Phrases.PatternStrings.nl(), Phrases.PatternStrings.nM()),
        [Phrases.PatternStrings.nm()] = new(Phrases.PatternStrings.nN(), Phrases.PatternStrings.nn()),
        [Phrases.PatternStrings.nO()] = new(Phrases.PatternStrings.no(), Phrases.PatternStrings.nP()),
        [Phrases.PatternStrings.np()] = new(Phrases.PatternStrings.nQ(), Phrases.PatternStrings.np()),
        [Phrases.PatternStrings.nq()] = new(Phrases.PatternStrings.nR(), Phrases.PatternStrings.nr()),
        [Phrases.PatternStrings.nS()] = new(Phrases.PatternStrings.ns(), Phrases.PatternStrings.nT()),
        [Phrases.PatternStrings.nt()] = new(Phrases.PatternStrings.nU(), Phrases.PatternStrings.nu()),
    };

    /// <summary>
    /// Backing store for the active language, read by the Language getter, IsGerman and the
    /// indexer. It starts at default(Language) and changes only in the Language setter. Writes must
    /// therefore go through that setter: assigning the field directly would skip the equality check
    /// and all three PropertyChanged notifications, and bound views would keep showing the old
    /// language. Any value other than Language.German makes the indexer return the English column.
    /// </summary>
    private Language language;

    /// <summary>
    /// Private and empty so that Current stays the only instance. It runs before _entries is
    /// initialized, so it must not read the table.
    /// </summary>
    private Texts() { }

    /// <summary>
    /// Raised synchronously from the Language setter, on whichever thread performs the set, once
    /// for each of the three names. Handlers run in subscription order. An exception thrown by one
    /// handler stops the remaining handlers and the remaining notifications and escapes from the
    /// setter, while the language field already holds the new value.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The current display language. Reading it has no side effects. Writing it is the only place
    /// shown where the active language changes and observers are told about it.
    /// </summary>
    public Language Language
    {
        // A plain read of the field; it raises nothing.
        get => language;
        // Any Language value is accepted; nothing checks that it is German or English. A value
        // that is neither makes the indexer, IsGerman and Pick treat it as English.
        set
        {
            // Returning early on an equal value means that setting the language it already has
            // raises nothing. For example, setting German while German is active leaves the field
            // and all observers untouched. A two-way binding that writes back the value it just
            // received therefore does not start another round of notifications.
            if (language == value)
                return;

            // The field is stored before any event fires, so a handler that reads Language,
            // IsGerman or the indexer already sees the new language. Moving this line below the
            // notifications would make the handlers render the old texts.
            language = value;
            // First of three notifications. Each takes its property name from an accessor rather
            // than a literal. A listener refreshes only the property whose name matches, so these
            // names decide which bindings re-read their values after a switch.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Phrases.PatternStrings.ET()));
            // Raised only after every handler of the first notification has returned.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Phrases.PatternStrings.Et()));
            // The last notification. It is never raised if a handler of an earlier notification
            // throws.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Phrases.PatternStrings.EU()));
        }
    }

    /// <summary>
    /// A true/false view of Language for two-state bindings. It has no storage of its own and
    /// always reflects the language field.
    /// </summary>
    public bool IsGerman
    {
        // True only for Language.German. Any other value, including one that is neither German nor
        // English, reads as false.
        get => language == Language.German;
        // Maps true to German and false to English and passes the result to the Language setter,
        // so the equality check and the notifications apply here too. Setting false while English
        // is active raises nothing. If the current value is neither German nor English, writing
        // false switches it to English and notifies. No notification is raised here for this
        // property itself, so IsGerman listeners refresh only if one of the three names raised in
        // the Language setter matches it.
        set => Language = value ? Language.German : Language.English;
    }

    /// <summary>
    /// A static projection of the table into flat (Key, English, German) tuples that ignores the
    /// active language. Select evaluates lazily: each enumeration walks _entries again and caches
    /// nothing. Callers that enumerate more than once, or need a stable list, should materialize
    /// it, for example with ToList. The order follows Dictionary enumeration, which the Dictionary
    /// contract does not define. A key that was replaced during initialization appears once,
    /// carrying the texts of its last row.
    /// </summary>
    public static IEnumerable<(string Key, string English, string German)> All =>
        _entries.Select(e => (e.Key, e.Value.English, e.Value.German));

    /// <summary>
    /// Looks the key up with the ordinal comparer. It returns the German text only when language is
    /// exactly German and the English text otherwise. An unknown key comes back unchanged, so a
    /// missing entry shows its key instead of failing. For example, with German active, this[k]
    /// yields entry.German when k is in the table and k itself when it is not. A null key is not
    /// caught, because Dictionary.TryGetValue throws ArgumentNullException. The language is read at
    /// call time, so a string fetched before a switch keeps the old language until it is fetched
    /// again.
    /// </summary>
    public string this[string key] =>
        _entries.TryGetValue(key, out var entry)
            ? language == Language.German ? entry.German : entry.English
            : key;

    /// <summary>
    /// Chooses between two strings supplied by the caller, using the same rule as the indexer:
    /// German only for Language.German, English otherwise. It uses neither the table nor Current,
    /// so it serves texts that have no key and can pick for a language other than the active one.
    /// The chosen argument is returned as given, even if it is null. For example,
    /// Pick(Language.English, a, b) returns a.
    /// </summary>
    public static string Pick(Language language, string english, string german) =>
        language == Language.German ? german : english;

    /// <summary>
    /// Gets the format string through Current's indexer, so the active language decides which text
    /// is used, then passes it with werte to string.Format, which formats numbers and dates with
    /// the current culture. For example, if the active text for the key is "{0} of {1}" and werte
    /// is 3, 5, the result is "3 of 5". An unknown key becomes the format string itself.
    /// string.Format throws FormatException when a placeholder index is at or above werte.Length or
    /// braces are malformed, so both language texts must fit the arguments callers pass.
    /// </summary>
    public static string Fill(string key, params object[] werte) =>
        string.Format(Current[key], werte);
}
