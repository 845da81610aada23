/*
 * Holds 81 strings as one byte table. The static constructor turns the table back into UTF-8 text
 * once, by XOR-ing every byte with its own position and the constant 170. Each GetStringN getter
 * names a fixed slice of that table by offset and byte length, and passes it with its slot number
 * to Decode. Decode turns the slice into a string and stores it in that slot of the cache, so only
 * the first call per slot pays for decoding. The slices sit back to back: every offset equals the
 * previous offset plus the previous length, ending at byte 1258.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ResourceStrings
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable
    {
        /// <summary>
        /// Shared by the static constructor, which rewrites it in place, and by Decode, which only
        /// reads it; after type initialization it holds the plain UTF-8 bytes of all strings end to
        /// end.
        /// </summary>
        internal static byte[] StringBytes;
        /// <summary>
        /// One slot per getter, indexed 0 to 80; a null slot means that string has not been built
        /// yet, so the ?? in its getter falls through to Decode.
        /// </summary>
        internal static string[] StringCache;
        /// <summary>
        /// Slot 0 covers bytes 0 to 4; the next getter starts at 0 + 5 = 5, and each later offset
        /// repeats that sum, so changing one length shifts every offset after it.
        /// </summary>
        public static string GetString0() { return StringCache[0] ?? Decode(0, 0, 5); }
        public static string GetString1() { return StringCache[1] ?? Decode(1, 5, 3); }
        /// <summary>
        /// The chain continues: slot 1 ends at 5 + 3 = 8, which is where this slot starts, and it
        /// ends at 8 + 10 = 18, the start of slot 3.
        /// </summary>
        public static string GetString2() { return StringCache[2] ?? Decode(2, 8, 10); }
        public static string GetString3() { return StringCache[3] ?? Decode(3, 18, 14); }
        public static string GetString4() { return StringCache[4] ?? Decode(4, 32, 15); }
        public static string GetString5() { return StringCache[5] ?? Decode(5, 47, 6); }
        public static string GetString6() { return StringCache[6] ?? Decode(6, 53, 5); }
        public static string GetString7() { return StringCache[7] ?? Decode(7, 58, 9); }
        public static string GetString8() { return StringCache[8] ?? Decode(8, 67, 13); }
        public static string GetString9() { return StringCache[9] ?? Decode(9, 80, 11); }
        public static string GetString10() { return StringCache[10] ?? Decode(10, 91, 18); }
        public static string GetString11() { return StringCache[11] ?? Decode(11, 109, 10); }
        public static string GetString12() { return StringCache[12] ?? Decode(12, 119, 12); }
        public static string GetString13() { return StringCache[13] ?? Decode(13, 131, 11); }
        public static string GetString14() { return StringCache[14] ?? Decode(14, 142, 12); }
        public static string GetString15() { return StringCache[15] ?? Decode(15, 154, 15); }
        public static string GetString16() { return StringCache[16] ?? Decode(16, 169, 13); }
        public static string GetString17() { return StringCache[17] ?? Decode(17, 182, 15); }
        /// <summary>
        /// Length 1 reads a single byte; offset 197 is 182 + 15 from the slot before, and slot 19
        /// starts right after it at 198.
        /// </summary>
        public static string GetString18() { return StringCache[18] ?? Decode(18, 197, 1); }
        public static string GetString19() { return StringCache[19] ?? Decode(19, 198, 8); }
        /// <summary>
        /// Lengths count UTF-8 bytes, not characters, so a slice holding multi-byte characters
        /// yields a string shorter than 31; a slice boundary falling inside such a character would
        /// produce replacement characters instead.
        /// </summary>
        public static string GetString20() { return StringCache[20] ?? Decode(20, 206, 31); }
        public static string GetString21() { return StringCache[21] ?? Decode(21, 237, 11); }
        public static string GetString22() { return StringCache[22] ?? Decode(22, 248, 1); }
        public static string GetString23() { return StringCache[23] ?? Decode(23, 249, 7); }
        public static string GetString24() { return StringCache[24] ?? Decode(24, 256, 11); }
        public static string GetString25() { return StringCache[25] ?? Decode(25, 267, 10); }
        public static string GetString26() { return StringCache[26] ?? Decode(26, 277, 14); }
        public static string GetString27() { return StringCache[27] ?? Decode(27, 291, 6); }
        public static string GetString28() { return StringCache[28] ?? Decode(28, 297, 15); }
        public static string GetString29() { return StringCache[29] ?? Decode(29, 312, 12); }
        public static string GetString30() { return StringCache[30] ?? Decode(30, 324, 24); }
        public static string GetString31() { return StringCache[31] ?? Decode(31, 348, 15); }
        public static string GetString32() { return StringCache[32] ?? Decode(32, 363, 8); }
        public static string GetString33() { return StringCache[33] ?? Decode(33, 371, 12); }
        public static string GetString34() { return StringCache[34] ?? Decode(34, 383, 17); }
        public static string GetString35() { return StringCache[35] ?? Decode(35, 400, 12); }
        public static string GetString36() { return StringCache[36] ?? Decode(36, 412, 14); }
        public static string GetString37() { return StringCache[37] ?? Decode(37, 426, 19); }
        public static string GetString38() { return StringCache[38] ?? Decode(38, 445, 16); }
        public static string GetString39() { return StringCache[39] ?? Decode(39, 461, 21); }
        public static string GetString40() { return StringCache[40] ?? Decode(40, 482, 19); }
        public static string GetString41() { return StringCache[41] ?? Decode(41, 501, 10); }
        public static string GetString42() { return StringCache[42] ?? Decode(42, 511, 15); }
        public static string GetString43() { return StringCache[43] ?? Decode(43, 526, 9); }
        public static string GetString44() { return StringCache[44] ?? Decode(44, 535, 15); }
        public static string GetString45() { return StringCache[45] ?? Decode(45, 550, 9); }
        public static string GetString46() { return StringCache[46] ?? Decode(46, 559, 9); }
        public static string GetString47() { return StringCache[47] ?? Decode(47, 568, 15); }
        public static string GetString48() { return StringCache[48] ?? Decode(48, 583, 13); }
        public static string GetString49() { return StringCache[49] ?? Decode(49, 596, 15); }
        public static string GetString50() { return StringCache[50] ?? Decode(50, 611, 5); }
        public static string GetString51() { return StringCache[51] ?? Decode(51, 616, 19); }
        public static string GetString52() { return StringCache[52] ?? Decode(52, 635, 13); }
        public static string GetString53() { return StringCache[53] ?? Decode(53, 648, 7); }
        public static string GetString54() { return StringCache[54] ?? Decode(54, 655, 10); }
        public static string GetString55() { return StringCache[55] ?? Decode(55, 665, 11); }
        public static string GetString56() { return StringCache[56] ?? Decode(56, 676, 10); }
        public static string GetString57() { return StringCache[57] ?? Decode(57, 686, 19); }
        public static string GetString58() { return StringCache[58] ?? Decode(58, 705, 17); }
        public static string GetString59() { return StringCache[59] ?? Decode(59, 722, 7); }
        public static string GetString60() { return StringCache[60] ?? Decode(60, 729, 4); }
        /// <summary>
        /// Runs from 733 to 762, and 733 + 30 = 763 is exactly the offset the next getter passes.
        /// </summary>
        public static string GetString61() { return StringCache[61] ?? Decode(61, 733, 30); }
        public static string GetString62() { return StringCache[62] ?? Decode(62, 763, 3); }
        public static string GetString63() { return StringCache[63] ?? Decode(63, 766, 4); }
        /// <summary>
        /// From 770 the 40 bytes end at 809, so slot 65 begins at 810.
        /// </summary>
        public static string GetString64() { return StringCache[64] ?? Decode(64, 770, 40); }
        public static string GetString65() { return StringCache[65] ?? Decode(65, 810, 12); }
        public static string GetString66() { return StringCache[66] ?? Decode(66, 822, 39); }
        /// <summary>
        /// Length 57 is the longest slice here; it spans 861 to 917, and slot 68 starts at 861 + 57
        /// = 918.
        /// </summary>
        public static string GetString67() { return StringCache[67] ?? Decode(67, 861, 57); }
        public static string GetString68() { return StringCache[68] ?? Decode(68, 918, 22); }
        public static string GetString69() { return StringCache[69] ?? Decode(69, 940, 20); }
        /// <summary>
        /// From 960 the 51 bytes reach 1010, matching the next offset of 1011.
        /// </summary>
        public static string GetString70() { return StringCache[70] ?? Decode(70, 960, 51); }
        public static string GetString71() { return StringCache[71] ?? Decode(71, 1011, 17); }
        public static string GetString72() { return StringCache[72] ?? Decode(72, 1028, 18); }
        public static string GetString73() { return StringCache[73] ?? Decode(73, 1046, 45); }
        public static string GetString74() { return StringCache[74] ?? Decode(74, 1091, 22); }
        public static string GetString75() { return StringCache[75] ?? Decode(75, 1113, 9); }
        public static string GetString76() { return StringCache[76] ?? Decode(76, 1122, 46); }
        public static string GetString77() { return StringCache[77] ?? Decode(77, 1168, 16); }
        public static string GetString78() { return StringCache[78] ?? Decode(78, 1184, 52); }
        public static string GetString79() { return StringCache[79] ?? Decode(79, 1236, 11); }
        /// <summary>
        /// Last slice, bytes 1247 to 1257; the byte table must hold at least 1247 + 11 = 1258
        /// entries, or Encoding.UTF8.GetString throws ArgumentOutOfRangeException for this slot.
        /// </summary>
        public static string GetString80() { return StringCache[80] ?? Decode(80, 1247, 11); }
        /// <summary>
        /// The runtime runs this once, before the first access to any static member of the class,
        /// so every getter reads the table only after the loop below has restored it.
        /// </summary>
        static StringTable()
        {
            // Size 81 matches the highest getter index 80; all slots start as null, which is what
            // lets each getter's ?? detect a string not built yet.
            StringCache = new string[81];
            // Stored form of all 81 strings; each entry is a UTF-8 byte XOR-ed with its position
            // and 170, and the loop below reverses that in place.
            StringBytes = new byte[] { 248, 206, 203, 193, 218, 143, 215, 141, 242, 209, 207, 197, 211, 196, 208, 133, 135, 155, 148, 153, 251, 199, 204, 212, 192, 214, 195, 240, 194, 151, 137, 149, 166, 171, 193, 250, 194, 230, 234, 232, 246, 234, 237, 228, 166, 186, 164, 194, 255, 233, 249, 252, 234, 214, 248, 189, 175, 179, 188, 177, 216, 246, 249, 240, 202, 214, 200, 197, 206, 163, 141, 158, 150, 176, 133, 132, 136, 199, 217, 197, 214, 219, 177, 138, 170, 151, 149, 142, 210, 206, 208, 179, 147, 133, 145, 150, 162, 191, 161, 174, 187, 161, 171, 190, 134, 162, 180, 164, 168, 140, 161, 188, 146, 178, 182, 173, 254, 226, 252, 241, 242, 158, 177, 178, 190, 190, 186, 176, 10, 22, 8, 5, 14, 125, 69, 74, 74, 87, 83, 1, 27, 7, 8, 5, 126, 94, 78, 80, 93, 90, 79, 29, 15, 19, 28, 17, 123, 86, 76, 113, 111, 125, 97, 106, 107, 124, 44, 48, 34, 47, 32, 72, 117, 116, 113, 96, 126, 90, 108, 57, 35, 63, 48, 61, 68, 114, 124, 120, 114, 66, 122, 97, 3, 7, 72, 84, 78, 65, 41, 12, 17, 26, 33, 53, 37, 93, 55, 42, 60, 47, 47, 56, 44, 58, 32, 48, 27, 16, 2, 30, 5, 24, 18, 1, 22, 8, 58, 48, 62, 59, 35, 42, 48, 34, 48, 41, 63, 10, 37, 38, 50, 50, 54, 60, 25, 42, 53, 57, 46, 0, 59, 40, 23, 3, 23, 111, 233, 199, 205, 200, 220, 252, 199, 196, 199, 208, 154, 224, 210, 196, 229, 214, 201, 210, 203, 205, 132, 243, 213, 222, 215, 221, 195, 212, 228, 210, 197, 192, 239, 248, 252, 194, 235, 246, 172, 176, 162, 175, 160, 201, 231, 245, 224, 242, 251, 233, 253, 208, 250, 191, 161, 189, 190, 179, 198, 244, 228, 228, 253, 250, 132, 203, 213, 201, 194, 207, 188, 159, 135, 149, 137, 142, 147, 148, 172, 132, 136, 159, 143, 152, 140, 154, 181, 153, 129, 211, 205, 209, 186, 158, 151, 144, 164, 184, 173, 155, 171, 188, 188, 162, 172, 176, 165, 146, 178, 166, 176, 160, 250, 230, 248, 245, 254, 146, 185, 174, 161, 178, 183, 180, 246, 234, 244, 249, 10, 101, 77, 94, 75, 93, 122, 72, 80, 80, 73, 78, 72, 7, 25, 5, 22, 27, 113, 74, 104, 94, 80, 84, 86, 19, 13, 17, 26, 23, 124, 84, 121, 94, 120, 109, 111, 123, 105, 45, 63, 35, 65, 106, 114, 110, 114, 108, 127, 105, 109, 119, 121, 108, 93, 115, 116, 97, 113, 118, 115, 59, 52, 88, 11, 8, 0, 0, 0, 10, 34, 12, 15, 6, 64, 92, 70, 75, 68, 53, 8, 30, 14, 16, 17, 10, 15, 48, 19, 16, 24, 24, 24, 18, 7, 85, 119, 107, 9, 34, 58, 38, 58, 36, 39, 49, 53, 47, 33, 52, 5, 43, 46, 44, 55, 43, 42, 115, 124, 9, 61, 56, 53, 63, 118, 106, 116, 16, 195, 197, 196, 198, 203, 220, 201, 236, 204, 197, 210, 192, 193, 194, 136, 133, 249, 212, 220, 220, 158, 130, 156, 248, 219, 221, 220, 222, 211, 196, 209, 244, 228, 255, 255, 230, 252, 251, 223, 249, 227, 247, 245, 242, 166, 186, 164, 169, 186, 210, 235, 214, 245, 191, 161, 189, 212, 225, 245, 248, 241, 246, 246, 240, 171, 133, 142, 155, 143, 136, 137, 193, 194, 167, 133, 151, 143, 132, 129, 172, 158, 219, 197, 217, 184, 141, 153, 148, 149, 146, 146, 148, 183, 153, 128, 130, 165, 185, 188, 134, 165, 239, 241, 237, 128, 166, 179, 181, 163, 169, 168, 172, 169, 175, 189, 183, 147, 186, 176, 185, 167, 189, 183, 253, 246, 148, 181, 185, 70, 88, 65, 78, 64, 15, 17, 13, 14, 3, 120, 81, 6, 26, 4, 9, 26, 119, 93, 79, 91, 83, 28, 0, 18, 31, 16, 98, 66, 69, 81, 84, 97, 43, 53, 41, 34, 47, 67, 125, 118, 74, 110, 33, 59, 39, 70, 96, 105, 111, 125, 119, 114, 118, 111, 105, 119, 125, 81, 127, 98, 96, 123, 103, 30, 41, 13, 26, 26, 10, 2, 1, 11, 16, 20, 4, 8, 61, 1, 12, 22, 30, 42, 24, 16, 24, 92, 64, 82, 50, 36, 50, 55, 54, 55, 49, 15, 13, 15, 1, 4, 4, 0, 0, 12, 19, 17, 19, 21, 19, 17, 19, 13, 3, 1, 3, 108, 108, 104, 104, 100, 100, 105, 2, 29, 14, 7, 30, 243, 134, 252, 193, 207, 219, 140, 198, 199, 218, 128, 197, 201, 194, 215, 133, 212, 212, 204, 153, 214, 222, 202, 216, 146, 199, 216, 212, 150, 197, 221, 210, 226, 255, 168, 239, 225, 253, 225, 236, 246, 173, 225, 241, 239, 168, 242, 228, 246, 242, 252, 248, 234, 250, 200, 245, 247, 179, 252, 248, 245, 242, 250, 246, 143, 203, 155, 140, 156, 153, 137, 159, 194, 130, 142, 146, 145, 130, 150, 128, 158, 219, 143, 144, 138, 151, 220, 152, 128, 129, 159, 131, 214, 163, 156, 144, 234, 167, 161, 170, 171, 161, 175, 168, 226, 176, 165, 179, 176, 162, 182, 229, 169, 190, 182, 173, 254, 190, 178, 253, 179, 189, 163, 166, 179, 165, 244, 161, 66, 74, 92, 9, 77, 64, 89, 65, 70, 3, 78, 78, 82, 7, 70, 64, 26, 73, 93, 88, 90, 17, 104, 85, 87, 19, 92, 88, 85, 82, 90, 86, 111, 43, 123, 108, 124, 121, 105, 127, 34, 98, 116, 33, 38, 100, 101, 107, 116, 116, 108, 57, 124, 122, 60, 111, 119, 114, 115, 121, 115, 115, 58, 53, 61, 2, 28, 1, 1, 26, 24, 77, 3, 67, 3, 14, 8, 9, 1, 6, 14, 18, 23, 23, 94, 11, 20, 24, 82, 31, 25, 18, 19, 25, 23, 16, 106, 40, 41, 39, 32, 32, 56, 109, 32, 38, 96, 34, 46, 34, 39, 46, 63, 63, 118, 13, 54, 58, 124, 62, 58, 54, 51, 58, 118, 49, 53, 60, 198, 206, 204, 135, 216, 157, 131, 201, 199, 213, 201, 194, 195, 212, 139, 215, 223, 215, 221, 216, 205, 218, 232, 213, 215, 147, 220, 216, 213, 210, 218, 214, 239, 171, 251, 236, 252, 249, 233, 255, 162, 231, 239, 228, 245, 167, 234, 234, 238, 187, 235, 236, 238, 239, 243, 239, 230, 179, 228, 249, 255, 228, 180, 236, 143, 159, 198, 159, 220, 192, 141, 142, 131, 135, 133, 140, 159, 200, 136, 128, 155, 159, 157, 139, 156, 144, 157, 143, 150, 133, 194, 222, 132, 146, 144, 144, 175, 166, 156, 161, 171, 239, 160, 164, 161, 166, 174, 162, 163, 231, 183, 160, 168, 173, 189, 171, 254, 187, 179, 184, 161, 243, 190, 190, 162, 247, 167, 160, 90, 91, 71, 91, 90, 15, 79, 66, 70, 70, 83, 1, 95, 66, 80, 11, 76, 9, 23, 88, 93, 94, 88, 88, 95, 74, 31, 66, 85, 88, 70, 80, 94, 99, 109, 41, 98, 102, 111, 104, 108, 96, 101, 33, 117, 98, 118, 115, 127, 105, 56, 125, 113, 122, 111, 61, 124, 124, 100, 49, 121, 113, 114, 112, 24, 75, 9, 73, 2, 10, 13, 9, 7, 17, 2, 14, 7, 21, 0, 69, 3, 30, 12, 87, 8, 77, 83, 11, 19, 31, 25, 21, 23, 3, 17, 3, 120, 100, 41, 42, 58, 38, 58, 44, 54, 38 };
            // One pass over the whole array; XOR is its own inverse, so this single pass restores
            // the text, while a second pass would bring back the stored form.
            for (int i = 0; i < StringBytes.Length; i++)
            {
                // The key is (i ^ 170) cut to its low byte: at i = 5 it is 5 ^ 170 = 175, and at i
                // = 256 it is 426, whose low byte is again 170, so the key sequence repeats every
                // 256 positions.
                StringBytes[i] = (byte)(StringBytes[i] ^ i ^ 170);
            }
        }
        /// <summary>
        /// Called only from the getters when their slot is still null; index picks the cache slot,
        /// while offset and length pick the byte slice, and the three must stay paired as each
        /// getter passes them.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            // Builds a new string on every call; without the caching step below, each getter call
            // would decode the same bytes again.
            string result = Encoding.UTF8.GetString(StringBytes, offset, length);
            // Filling the slot makes the getter's ?? return this string from then on; if two
            // threads reach the same empty slot at once, both write an equal string here and
            // either one remains.
            StringCache[index] = result;
            // The instance just cached is returned, so the first call and later calls give equal
            // text.
            return result;
        }
    }
}
