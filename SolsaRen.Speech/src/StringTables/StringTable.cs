/*
 * Holds a fixed table of 92 text entries packed into one byte array, and hands each one out
 * through a numbered static accessor. The static constructor transforms the whole array in place
 * once, before any member is used. After that, each GetStringAtN call checks its slot in
 * CachedStrings, and on the first call only it has Decode turn a fixed byte slice into a UTF-8
 * string and store it there. The slices sit end to end in index order, so entry N begins where
 * entry N-1 ends. The array, the cache size and the accessors all share this one layout and must
 * be kept in step when an entry is added or changed.
 */
using System.Runtime.InteropServices;

namespace StringTables {
    /// <summary>
    /// Only static members are declared, so the layout attribute has no instance fields to arrange;
    /// the type is used purely through its static accessors.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable {
        /// <summary>
        /// Starts as the stored byte form and, once the static constructor finishes, holds the
        /// transformed bytes that Decode reads. It is internal and writable, so any other write to
        /// it changes what later first calls return, while strings already cached stay as they
        /// were.
        /// </summary>
        internal static byte[] EncryptedData;
        /// <summary>
        /// One slot per accessor, indexed 0 to 91; a null slot means the entry has not been decoded
        /// yet, and Decode fills it on the first request.
        /// </summary>
        internal static string[] CachedStrings;
        /// <summary>
        /// The runtime runs this once, before the first access to any static member, so the
        /// in-place transform below always finishes before any Decode call reads the array.
        /// </summary>
        static StringTable() {
            // The size must equal the number of accessors; an accessor numbered 92 or higher would
            // throw IndexOutOfRangeException as soon as it read its slot.
            CachedStrings = new string[92];
            EncryptedData = new byte[] { 254, 217, 201, 199, 221, 204, 222, 196, 192, 198, 196, 242, 195, 192, 201, 192, 212, 207, 152, 194, 158, 236, 200, 220, 192, 199, 144, 140, 150, 155, 148, 240, 228, 239, 168, 180, 174, 163, 172, 217, 231, 251, 244, 161, 187, 167, 168, 165, 217, 244, 246, 255, 247, 251, 249, 243, 241, 246, 176, 172, 182, 183, 180, 181, 190, 153, 137, 135, 157, 140, 158, 132, 146, 151, 137, 142, 136, 181, 129, 150, 143, 151, 140, 170, 155, 152, 145, 152, 156, 135, 131, 209, 203, 215, 216, 213, 139, 190, 172, 160, 161, 139, 185, 191, 163, 183, 169, 174, 168, 231, 249, 229, 246, 251, 136, 171, 177, 188, 185, 174, 161, 186, 190, 182, 130, 190, 185, 176, 10, 22, 8, 5, 14, 125, 73, 76, 78, 119, 73, 76, 67, 97, 69, 70, 78, 84, 74, 25, 3, 31, 111, 77, 87, 86, 83, 89, 123, 88, 80, 80, 102, 66, 102, 111, 97, 70, 104, 45, 63, 35, 44, 33, 67, 105, 99, 108, 116, 126, 56, 36, 62, 51, 60, 89, 125, 100, 126, 125, 121, 118, 112, 64, 24, 7, 72, 84, 78, 67, 76, 33, 13, 0, 1, 13, 40, 6, 9, 0, 90, 70, 88, 85, 94, 54, 15, 60, 0, 16, 24, 24, 0, 18, 84, 72, 106, 103, 104, 8, 62, 63, 62, 34, 58, 42, 45, 32, 50, 34, 23, 44, 32, 62, 21, 59, 126, 98, 124, 113, 114, 31, 57, 50, 51, 57, 55, 48, 138, 150, 136, 133, 142, 235, 201, 222, 193, 209, 201, 209, 210, 206, 203, 203, 154, 134, 152, 202, 211, 222, 208, 209, 156, 214, 222, 217, 194, 195, 196, 198, 176, 164, 167, 225, 251, 232, 235, 228, 236, 228, 230, 224, 229, 226, 170, 230, 245, 180, 255, 254, 251, 237, 251, 252, 252, 252, 230, 190, 225, 255, 253, 230, 154, 142, 154, 199, 141, 159, 156, 194, 144, 134, 147, 142, 138, 145, 129, 202, 151, 154, 145, 151, 209, 152, 155, 144, 158, 222, 131, 156, 151, 155, 152, 219, 175, 165, 230, 171, 167, 161, 171, 170, 175, 175, 237, 178, 171, 166, 168, 169, 244, 190, 182, 247, 188, 182, 178, 144, 155, 135, 155, 189, 179, 190, 186, 176, 89, 11, 127, 65, 71, 92, 92, 72, 80, 14, 109, 78, 66, 66, 72, 73, 22, 27, 86, 76, 76, 31, 82, 82, 81, 91, 16, 75, 67, 90, 20, 99, 111, 121, 111, 101, 107, 102, 111, 101, 103, 109, 32, 104, 104, 115, 97, 119, 127, 104, 107, 120, 112, 107, 50, 112, 119, 119, 121, 100, 123, 57, 113, 123, 2, 31, 28, 25, 29, 85, 67, 66, 10, 22, 7, 6, 15, 9, 3, 3, 27, 24, 29, 87, 29, 16, 83, 26, 21, 22, 2, 22, 23, 25, 27, 3, 101, 60, 32, 32, 61, 63, 41, 63, 108, 32, 48, 49, 105, 53, 33, 54, 53, 55, 46, 60, 113, 50, 61, 52, 60, 124, 55, 54, 59, 59, 121, 56, 207, 207, 193, 220, 195, 129, 201, 195, 140, 193, 201, 207, 193, 192, 201, 201, 151, 214, 221, 221, 215, 202, 209, 147, 215, 221, 158, 211, 223, 217, 249, 220, 254, 255, 228, 236, 252, 234, 255, 173, 213, 235, 233, 242, 246, 226, 246, 168, 215, 244, 252, 252, 242, 243, 176, 189, 254, 242, 254, 246, 229, 246, 249, 240, 152, 203, 157, 135, 138, 207, 153, 131, 133, 134, 142, 128, 147, 130, 150, 197, 155, 151, 139, 217, 146, 158, 142, 154, 151, 222, 134, 194, 219, 131, 129, 135, 168, 164, 230, 165, 175, 189, 171, 168, 239, 181, 243, 236, 178, 178, 182, 167, 181, 179, 172, 173, 174, 172, 230, 242, 253, 187, 165, 182, 177, 190, 186, 178, 76, 74, 75, 76, 0, 76, 67, 2, 69, 68, 69, 83, 65, 70, 74, 74, 76, 20, 79, 81, 87, 76, 76, 88, 64, 29, 83, 65, 70, 24, 70, 80, 121, 100, 100, 127, 107, 32, 97, 108, 107, 109, 47, 102, 97, 106, 104, 40, 118, 122, 106, 126, 123, 50, 106, 46, 63, 103, 101, 99, 116, 120, 58, 119, 3, 5, 15, 14, 3, 3, 65, 1, 3, 17, 7, 4, 75, 17, 87, 72, 14, 14, 10, 27, 17, 81, 30, 20, 28, 49, 25, 2, 26, 22, 26, 18, 106, 41, 45, 58, 58, 42, 63, 109, 21, 43, 41, 50, 54, 34, 54, 104, 23, 52, 60, 60, 50, 51, 114, 125, 28, 38, 36, 43, 34, 119, 48, 48, 196, 139, 238, 197, 219, 200, 199, 194, 204, 215, 197, 217, 210, 139, 132, 199, 200, 218, 205, 218, 214, 203, 156, 220, 208, 214, 194, 145, 211, 222, 218, 208, 170, 204, 250, 232, 232, 230, 231, 230, 227, 241, 244, 228, 168, 247, 229, 247, 251, 240, 253, 252, 234, 178, 249, 243, 250, 231, 228, 225, 229, 173, 187, 186, 141, 130, 156, 129, 155, 141, 194, 142, 141, 142, 207, 138, 212, 202, 130, 150, 155, 212, 139, 145, 155, 141, 140, 156, 223, 156, 158, 159, 142, 216, 134, 144, 166, 174, 169, 186, 171, 188, 227, 169, 173, 180, 174, 173, 169, 166, 160, 234, 187, 168, 170, 244, 179, 176, 184, 184, 190, 160, 255, 162, 190, 178, 166, 165, 75, 6, 71, 71, 64, 87, 1, 67, 71, 78, 79, 12, 86, 70, 86, 68, 81, 94, 93, 77, 19, 75, 88, 73, 31, 3, 30, 7, 84, 26, 66, 7, 39, 98, 102, 125, 54, 33, 120, 108, 112, 45, 98, 123, 52, 116, 108, 96, 104, 107, 121, 52, 113, 113, 114, 101, 63, 125, 117, 124, 121, 58, 100, 116, 24, 10, 3, 12, 11, 27, 65, 25, 6, 23, 77, 81, 72, 81, 6, 72, 12, 73, 85, 16, 16, 11, 68, 62, 49, 94, 50, 40, 91, 67, 90, 69, 106, 99, 6, 31, 7, 11, 5, 12, 98, 45, 37, 47, 40, 34, 42, 108, 17, 55, 61, 48, 48, 58, 46, 125, 51, 63, 35, 113, 1, 63, 61, 38, 218, 206, 218, 137, 219, 193, 200, 141, 195, 214, 195, 201, 134, 200, 204, 203, 223, 155, 255, 203, 223, 217, 213, 214, 217, 210, 194, 197, 211, 151, 214, 199, 235, 254, 235, 225, 236, 238, 254, 173, 241, 224, 232, 239, 227, 235, 232, 171, 186, 208, 253, 247, 240, 235, 188, 246, 247, 250, 254, 244, 248, 183, 210, 249, 159, 140, 131, 134, 128, 155, 137, 149, 150, 205, 144, 128, 148, 134, 143, 128, 159, 143, 213, 148, 139, 147, 136, 148, 154, 135, 132, 129, 133, 205, 219, 218, 173, 162, 188, 161, 187, 173, 226, 174, 173, 174, 239, 170, 244, 234, 162, 182, 187, 244, 171, 177, 187, 173, 172, 188, 255, 188, 190, 191, 174, 248, 166, 176, 70, 78, 73, 90, 75, 92, 3, 73, 77, 84, 78, 77, 73, 70, 64, 10, 91, 72, 74, 20, 83, 80, 88, 88, 94, 64, 31, 66, 94, 82, 70, 69, 107, 38, 103, 103, 96, 119, 33, 99, 103, 110, 111, 44, 118, 102, 118, 100, 113, 126, 125, 109, 51, 107, 120, 105, 63, 35, 62, 39, 116, 58, 98, 38, 71, 2, 6, 29, 86, 65, 24, 12, 16, 77, 2, 27, 84, 20, 12, 0, 8, 11, 25, 84, 17, 17, 18, 5, 95, 29, 21, 28, 25, 90, 4, 20, 56, 42, 35, 44, 43, 59, 97, 57, 38, 55, 109, 113, 104, 113, 38, 104, 44, 104, 117, 48, 48, 43, 100, 16, 55, 59, 34, 34, 38, 37, 53, 54, 194, 194, 207, 135, 142, 249, 201, 223, 213, 198, 195, 201, 213, 194, 200, 209, 154, 218, 211, 195, 219, 209, 200, 223, 215, 219, 209, 215, 194, 210, 192, 208, 249, 171, 205, 231, 233, 227, 229, 254, 225, 235, 160, 236, 239, 243, 164, 193, 255, 238, 236, 234, 253, 247, 188, 127, 18, 7, 176, 247, 85, 43, 230, 181, 172, 158, 134, 130, 206, 154, 130, 143, 144, 130, 149, 130, 142, 133, 133, 151, 212, 182, 151, 157, 155, 147, 184, 146, 133, 157, 156, 158, 151, 147, 164, 135, 165, 172, 186, 172, 189, 188, 142, 180, 182, 166, 179, 147, 163, 164, 161, 172, 172, 190, 188, 249, 227, 255, 240, 253, 134, 188, 164, 176, 186, 149, 173, 161, 79, 88, 8, 20, 14, 3, 12, 107, 80, 66, 67, 85, 79, 72, 74, 5, 7, 27, 107, 82, 71, 126, 104, 126, 95, 92, 84, 84, 90, 68, 97, 91, 104, 110, 99, 104, 96, 97, 120, 104, 34, 70, 114, 106, 99, 105, 106, 112, 116, 124, 107, 116, 127, 108, 127, 117, 123, 125, 117, 43, 54, 114, 122, 118, 5, 15, 13, 27, 10, 10, 15, 2, 6, 6, 18, 11, 9, 14, 10, 0, 8, 15, 23, 18, 27, 17, 15, 83, 6, 11, 4, 5, 25, 28, 17, 27, 57, 101, 60, 49, 58, 111, 42, 40, 42, 47, 52, 97, 47, 41, 100, 43, 63, 54, 55, 6, 42, 45, 61, 51, 33, 55, 37, 50, 51, 37, 51, 39, 207, 206, 204, 208, 241, 220, 201, 204, 208, 192, 200, 209, 199, 213, 197, 206, 223, 222, 204, 150, 243, 208, 216, 216, 222, 223, 223, 195, 210, 217, 209, 199, 170, 229, 225, 234, 230, 251, 172, 234, 231, 229, 245, 239, 226, 226, 234, 191, 186, 177, 182, 246, 240, 241, 228, 214, 247, 250, 254, 244, 182, 186, 208, 244, 158, 142, 129, 201, 135, 129, 204, 205, 133, 134, 134, 148, 136, 131, 129, 139, 212, 212, 142, 200, 209, 158, 137, 153, 155, 156, 223, 133, 132, 150, 154, 134, 169, 185, 161, 185, 186, 166, 163, 163, 177, 129, 165, 160, 180, 162, 182, 183, 191, 182, 183, 173, 187, 240, 168, 184, 170, 167, 254, 161, 183, 165, 160, 145, 75, 88, 8, 104, 92, 76, 68, 68, 84, 3, 69, 79, 82, 79, 77, 64, 86, 79, 24, 82, 91, 86, 82, 88, 92, 19, 127, 67, 82, 89, 81, 71, 42, 37, 69, 102, 106, 106, 96, 97, 102, 98, 116, 100, 111, 39, 106, 108, 121, 115, 108, 57, 121, 122, 122, 104, 124, 119, 117, 127, 44, 55, 99, 125, 3, 24, 24, 12, 28, 64, 11, 10, 15, 15, 77, 29, 3, 9, 3, 23, 31, 30, 28, 0, 28, 26, 29, 16, 21, 1, 21, 20, 18, 14, 89, 27, 37, 59, 58, 38, 35, 63, 56, 36, 44, 55, 120, 32, 51, 35, 45, 42, 117, 44, 57, 47, 56, 54, 48, 56, 38, 33, 49, 63, 37, 58, 61, 38, 217, 194, 199, 199, 128, 216, 205, 219, 207, 204, 196, 196, 202, 203, 197, 203, 221, 206, 217, 222, 219, 213, 207, 210, 220, 193, 213, 194, 198, 216, 218, 198, 239, 212, 238, 230, 252, 226, 237, 249, 242, 241, 239, 236, 246, 243, 192, 224, 249, 244, 252, 240, 240, 248, 204, 252, 225, 224, 219, 244, 239, 183, 169, 181, 198, 203, 189, 154, 139, 191, 158, 130, 143, 147, 148, 193, 219, 199, 200, 197, 184, 158, 153, 148, 173, 154, 157, 143, 145, 155, 208, 204, 214 };

            // Each byte is XORed with its position and with 170, and the cast back to byte keeps
            // only the low 8 bits of the int result. For position 300, for example, only 300 & 255
            // = 44 of the position affects the byte, so the position pattern repeats every 256
            // bytes. XOR undoes itself, so running this loop a second time would restore the
            // stored bytes instead of the decoded ones; it has to run exactly once.
            for (var index = 0; index < EncryptedData.Length; index++)
                EncryptedData[index] = (byte)(EncryptedData[index] ^ index ^ 170);
        }

        /// <summary>
        /// Reads length bytes starting at offset, turns them into a string as UTF-8, stores it in
        /// the given slot and returns it. The slice must lie inside the array, or GetString throws
        /// ArgumentOutOfRangeException and nothing is cached. Length counts bytes, not characters,
        /// so an entry holding multibyte characters yields a string shorter than its byte count.
        /// </summary>
        static string Decode(int index, int offset, int length) {
            // Each run of GetString builds a new string from the bytes, which is why the result is
            // kept in the cache instead of being rebuilt on every accessor call.
            var value = System.Text.Encoding.UTF8.GetString(EncryptedData, offset, length);

            // Storing before returning means later calls to the same accessor get this instance
            // back through the ?? check and never decode again. Two threads making the first call
            // together may both decode; the later write only replaces a string built from the same
            // bytes.
            CachedStrings[index] = value;
            return value;
        }

        /// <summary>
        /// Each accessor passes its own number as the slot index, plus a fixed offset and byte
        /// count. Entry 0 covers bytes 0 through 17, 18 bytes in all.
        /// </summary>
        public static string GetStringAt0() { return CachedStrings[0] ?? Decode(0, 0, 18); }
        /// <summary>
        /// Offsets are contiguous: entry 1 starts at 18, the end of entry 0 (0 + 18), and its 3
        /// bytes end at 21, where entry 2 begins. Changing one length means shifting every later
        /// offset by the same amount.
        /// </summary>
        public static string GetStringAt1() { return CachedStrings[1] ?? Decode(1, 18, 3); }
        public static string GetStringAt2() { return CachedStrings[2] ?? Decode(2, 21, 8); }
        public static string GetStringAt3() { return CachedStrings[3] ?? Decode(3, 29, 8); }
        public static string GetStringAt4() { return CachedStrings[4] ?? Decode(4, 37, 9); }
        public static string GetStringAt5() { return CachedStrings[5] ?? Decode(5, 46, 15); }
        public static string GetStringAt6() { return CachedStrings[6] ?? Decode(6, 61, 2); }
        /// <summary>
        /// Entry 7 is a single byte at offset 63, so entry 8 starts at 64; short entries still go
        /// through the same cache check as long ones.
        /// </summary>
        public static string GetStringAt7() { return CachedStrings[7] ?? Decode(7, 63, 1); }
        public static string GetStringAt8() { return CachedStrings[8] ?? Decode(8, 64, 19); }
        public static string GetStringAt9() { return CachedStrings[9] ?? Decode(9, 83, 11); }
        public static string GetStringAt10() { return CachedStrings[10] ?? Decode(10, 94, 18); }
        public static string GetStringAt11() { return CachedStrings[11] ?? Decode(11, 112, 19); }
        public static string GetStringAt12() { return CachedStrings[12] ?? Decode(12, 131, 19); }
        /// <summary>
        /// Entry 13 starts at 150 = 131 + 19, the end of entry 12, and its 15 bytes end at 165
        /// where entry 14 begins.
        /// </summary>
        public static string GetStringAt13() { return CachedStrings[13] ?? Decode(13, 150, 15); }
        public static string GetStringAt14() { return CachedStrings[14] ?? Decode(14, 165, 5); }
        public static string GetStringAt15() { return CachedStrings[15] ?? Decode(15, 170, 11); }
        public static string GetStringAt16() { return CachedStrings[16] ?? Decode(16, 181, 16); }
        public static string GetStringAt17() { return CachedStrings[17] ?? Decode(17, 197, 14); }
        public static string GetStringAt18() { return CachedStrings[18] ?? Decode(18, 211, 14); }
        public static string GetStringAt19() { return CachedStrings[19] ?? Decode(19, 225, 22); }
        public static string GetStringAt20() { return CachedStrings[20] ?? Decode(20, 247, 12); }
        public static string GetStringAt21() { return CachedStrings[21] ?? Decode(21, 259, 16); }
        public static string GetStringAt22() { return CachedStrings[22] ?? Decode(22, 275, 8); }
        /// <summary>
        /// Entry 23 starts at 283 = 275 + 8 and spans 75 bytes, ending at 358 where entry 24
        /// starts.
        /// </summary>
        public static string GetStringAt23() { return CachedStrings[23] ?? Decode(23, 283, 75); }
        public static string GetStringAt24() { return CachedStrings[24] ?? Decode(24, 358, 17); }
        public static string GetStringAt25() { return CachedStrings[25] ?? Decode(25, 375, 3); }
        public static string GetStringAt26() { return CachedStrings[26] ?? Decode(26, 378, 61); }
        public static string GetStringAt27() { return CachedStrings[27] ?? Decode(27, 439, 9); }
        public static string GetStringAt28() { return CachedStrings[28] ?? Decode(28, 448, 76); }
        /// <summary>
        /// Entry 29 begins at 524 = 448 + 76, directly after the 76-byte entry 28.
        /// </summary>
        public static string GetStringAt29() { return CachedStrings[29] ?? Decode(29, 524, 18); }
        public static string GetStringAt30() { return CachedStrings[30] ?? Decode(30, 542, 69); }
        public static string GetStringAt31() { return CachedStrings[31] ?? Decode(31, 611, 14); }
        public static string GetStringAt32() { return CachedStrings[32] ?? Decode(32, 625, 81); }
        public static string GetStringAt33() { return CachedStrings[33] ?? Decode(33, 706, 23); }
        public static string GetStringAt34() { return CachedStrings[34] ?? Decode(34, 729, 84); }
        public static string GetStringAt35() { return CachedStrings[35] ?? Decode(35, 813, 11); }
        /// <summary>
        /// Entries 36 and 41 are the longest slices, 117 bytes each; entry 36 ends at 824 + 117 =
        /// 941, where entry 37 begins.
        /// </summary>
        public static string GetStringAt36() { return CachedStrings[36] ?? Decode(36, 824, 117); }
        public static string GetStringAt37() { return CachedStrings[37] ?? Decode(37, 941, 42); }
        public static string GetStringAt38() { return CachedStrings[38] ?? Decode(38, 983, 25); }
        public static string GetStringAt39() { return CachedStrings[39] ?? Decode(39, 1008, 90); }
        public static string GetStringAt40() { return CachedStrings[40] ?? Decode(40, 1098, 14); }
        /// <summary>
        /// Entry 41 starts at 1112 = 1098 + 14 and ends at 1229, the start of entry 42.
        /// </summary>
        public static string GetStringAt41() { return CachedStrings[41] ?? Decode(41, 1112, 117); }
        public static string GetStringAt42() { return CachedStrings[42] ?? Decode(42, 1229, 42); }
        public static string GetStringAt43() { return CachedStrings[43] ?? Decode(43, 1271, 90); }
        public static string GetStringAt44() { return CachedStrings[44] ?? Decode(44, 1361, 21); }
        public static string GetStringAt45() { return CachedStrings[45] ?? Decode(45, 1382, 16); }
        public static string GetStringAt46() { return CachedStrings[46] ?? Decode(46, 1398, 15); }
        public static string GetStringAt47() { return CachedStrings[47] ?? Decode(47, 1413, 13); }
        public static string GetStringAt48() { return CachedStrings[48] ?? Decode(48, 1426, 6); }
        public static string GetStringAt49() { return CachedStrings[49] ?? Decode(49, 1432, 6); }
        /// <summary>
        /// Entry 50 starts at 1438 = 1432 + 6 and runs 31 bytes to 1469, where entry 51 begins.
        /// </summary>
        public static string GetStringAt50() { return CachedStrings[50] ?? Decode(50, 1438, 31); }
        public static string GetStringAt51() { return CachedStrings[51] ?? Decode(51, 1469, 7); }
        public static string GetStringAt52() { return CachedStrings[52] ?? Decode(52, 1476, 7); }
        public static string GetStringAt53() { return CachedStrings[53] ?? Decode(53, 1483, 6); }
        public static string GetStringAt54() { return CachedStrings[54] ?? Decode(54, 1489, 10); }
        public static string GetStringAt55() { return CachedStrings[55] ?? Decode(55, 1499, 20); }
        public static string GetStringAt56() { return CachedStrings[56] ?? Decode(56, 1519, 15); }
        public static string GetStringAt57() { return CachedStrings[57] ?? Decode(57, 1534, 13); }
        public static string GetStringAt58() { return CachedStrings[58] ?? Decode(58, 1547, 9); }
        public static string GetStringAt59() { return CachedStrings[59] ?? Decode(59, 1556, 29); }
        public static string GetStringAt60() { return CachedStrings[60] ?? Decode(60, 1585, 6); }
        public static string GetStringAt61() { return CachedStrings[61] ?? Decode(61, 1591, 6); }
        public static string GetStringAt62() { return CachedStrings[62] ?? Decode(62, 1597, 10); }
        public static string GetStringAt63() { return CachedStrings[63] ?? Decode(63, 1607, 10); }
        public static string GetStringAt64() { return CachedStrings[64] ?? Decode(64, 1617, 24); }
        public static string GetStringAt65() { return CachedStrings[65] ?? Decode(65, 1641, 6); }
        public static string GetStringAt66() { return CachedStrings[66] ?? Decode(66, 1647, 7); }
        public static string GetStringAt67() { return CachedStrings[67] ?? Decode(67, 1654, 4); }
        public static string GetStringAt68() { return CachedStrings[68] ?? Decode(68, 1658, 5); }
        public static string GetStringAt69() { return CachedStrings[69] ?? Decode(69, 1663, 34); }
        /// <summary>
        /// Entry 70 is one byte at offset 1697, so entry 71 starts at 1698.
        /// </summary>
        public static string GetStringAt70() { return CachedStrings[70] ?? Decode(70, 1697, 1); }
        public static string GetStringAt71() { return CachedStrings[71] ?? Decode(71, 1698, 28); }
        public static string GetStringAt72() { return CachedStrings[72] ?? Decode(72, 1726, 8); }
        public static string GetStringAt73() { return CachedStrings[73] ?? Decode(73, 1734, 5); }
        /// <summary>
        /// Entries 74 and 75 are one and two bytes long: 1739 + 1 = 1740, then 1740 + 2 = 1742 for
        /// entry 76.
        /// </summary>
        public static string GetStringAt74() { return CachedStrings[74] ?? Decode(74, 1739, 1); }
        public static string GetStringAt75() { return CachedStrings[75] ?? Decode(75, 1740, 2); }
        public static string GetStringAt76() { return CachedStrings[76] ?? Decode(76, 1742, 6); }
        public static string GetStringAt77() { return CachedStrings[77] ?? Decode(77, 1748, 4); }
        public static string GetStringAt78() { return CachedStrings[78] ?? Decode(78, 1752, 15); }
        public static string GetStringAt79() { return CachedStrings[79] ?? Decode(79, 1767, 4); }
        public static string GetStringAt80() { return CachedStrings[80] ?? Decode(80, 1771, 9); }
        public static string GetStringAt81() { return CachedStrings[81] ?? Decode(81, 1780, 4); }
        public static string GetStringAt82() { return CachedStrings[82] ?? Decode(82, 1784, 16); }
        public static string GetStringAt83() { return CachedStrings[83] ?? Decode(83, 1800, 5); }
        /// <summary>
        /// Entry 84 begins at 1805 = 1800 + 5 and spans 8 bytes to 1813.
        /// </summary>
        public static string GetStringAt84() { return CachedStrings[84] ?? Decode(84, 1805, 8); }
        public static string GetStringAt85() { return CachedStrings[85] ?? Decode(85, 1813, 4); }
        public static string GetStringAt86() { return CachedStrings[86] ?? Decode(86, 1817, 15); }
        public static string GetStringAt87() { return CachedStrings[87] ?? Decode(87, 1832, 6); }
        public static string GetStringAt88() { return CachedStrings[88] ?? Decode(88, 1838, 12); }
        public static string GetStringAt89() { return CachedStrings[89] ?? Decode(89, 1850, 6); }
        public static string GetStringAt90() { return CachedStrings[90] ?? Decode(90, 1856, 14); }
        /// <summary>
        /// The last entry, 91, starts at 1870 and ends at 1870 + 15 = 1885. The array must be at
        /// least that long, or this call throws inside GetString.
        /// </summary>
        public static string GetStringAt91() { return CachedStrings[91] ?? Decode(91, 1870, 15); }
    }
}
