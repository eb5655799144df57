using System;
using UnityEngine;

namespace Toolbox {
    /// <summary>
    /// Static helpers for random picks. Overloads without a hash use Unity's global generator;
    /// overloads taking a hash return the same result for the same inputs every time.
    /// </summary>
    public class RandomTools {
        /// <summary>
        /// Float overload of Unity's Random.Range, where both ends are inclusive.
        /// </summary>
        public static float RandomInRange(float a, float b) {
            return UnityEngine.Random.Range(a, b);
        }

        /// <summary>
        /// Picks a random number from range [a, b] where <c>a</c> and <c>b</c> are <b>inclusive</b>.
        /// </summary>
        /// <param name="a">First number. Can be higher or lower than second.</param>
        /// <param name="b">Second number. Can be higher or lower than first.</param>
        /// <returns>Number in range [a, b].</returns>
        public static int RandomInRange(int a, int b) {
            // Equal ends have a single possible answer, so this returns it without drawing.
            if(a == b) return a;
            // Unity's int Range excludes its upper end, so adding one makes 'b' reachable. For
            // example, (3, 5) calls Range(3, 6) and gives 3, 4 or 5.
            if(b > a) return UnityEngine.Random.Range(a, b + 1);
            //b is less than a
            else return UnityEngine.Random.Range(b, a + 1);
        }

        /// <summary>
        /// Picks a random number from range [a, b] where <c>a</c> and <c>b</c> are <b>inclusive</b>.
        /// </summary>
        /// <param name="from">First number. Can be higher or lower than second.</param>
        /// <param name="to">Second number. Can be higher or lower than first.</param>
        /// <returns>Number in range [a, b].</returns>
        public static int RandomInRange(int from, int to, int hash) {
            // With equal ends the result is always 'from', and the hash is ignored.
            if(from == to) return from;
            // Swapping the ends lets callers pass the range in either order.
            if(to < from) {
                int temp = from;
                from = to;
                to = temp;
            }

            //Transform 'hash' from range of [int.MinValue, int.MaxValue] to [0, 1]
            float lerpT = Mathf.InverseLerp(int.MinValue, int.MaxValue, HashTools.JenkinsHash(hash));

            // The lerp runs to to + 1 so the top value gets a full-width slice of the hash range.
            // For example, (0, 2) maps t in [0, 1] onto [0, 3], and floor gives 0, 1 or 2.
            float unclamped = 0f;
            unclamped = Mathf.Lerp(from, to + 1, lerpT);

            // When t is exactly 1 the lerp reaches to + 1, and the clamp pulls that single case
            // back into range.
            int number = Mathf.FloorToInt(unclamped);
            number = Mathf.Clamp(number, from, to);

            return number;
        }

        /// <summary>
        /// Picks a random number from range [a, b].
        /// </summary>
        /// <param name="from">First number. Can be higher or lower than second.</param>
        /// <param name="to">Second number. Can be higher or lower than first.</param>
        /// <returns>Number in range [a, b].</returns>
        public static float RandomInRange(float from, float to, int hash) {
            // Swapping the ends lets callers pass the range in either order. There is no
            // equal-ends shortcut because the lerp already returns 'from' when the ends match.
            if(to < from) {
                float temp = from;
                from = to;
                to = temp;
            }

            //Transform 'hash' from range of [int.MinValue, int.MaxValue] to [0, 1]
            float lerpT = Mathf.InverseLerp(int.MinValue, int.MaxValue, HashTools.JenkinsHash(hash));

            // The same hash always gives the same value for the same range, so results repeat
            // between runs.
            return Mathf.Lerp(from, to, lerpT);
        }

        /// <summary>
        /// Pick a value from one of the ranges. The ranges' length affect the balance.
        /// Try to pick from B when length of A is 1, and A 2 (dice roll).
        /// </summary>
        /// <param name="preferB">Prefer 'b' if 'a' was zero in length.</param>
        public static float RandomInTwoRanges(float aFrom, float aTo, float bFrom, float bTo, bool preferB) {
            // Both ranges are normalised so that the lengths below are never negative.
            if(aTo < aFrom) {
                float temp = aFrom;
                aFrom = aTo;
                aTo = temp;
            }
            if(bTo < bFrom) {
                float temp = bFrom;
                bFrom = bTo;
                bTo = temp;
            }
            float lengthA = aTo - aFrom;
            float lengthB = bTo - bFrom;

            // A range of near-zero length cannot be sampled in a useful way, so the other range is
            // used instead.
            bool zeroA = Mathf.Approximately(lengthA, 0f);
            bool zeroB = Mathf.Approximately(lengthB, 0f);
            // With both ranges empty, 'preferB' only decides which fixed endpoint is returned.
            if(zeroA && zeroB)
                return preferB ? bFrom : aFrom;
            if(zeroA)
                return RandomInRange(bFrom, bTo);
            if(zeroB)
                return RandomInRange(aFrom, aTo);

            float bBalance;
            // Given two non-zero lengths, 'bBalance' is taken to be B's share of the total. B is
            // picked when the roll is at or below it, so the longer range is picked more often.
            bool canCalculateBalance = MathTools.TryGetBalance(lengthA, lengthB, out bBalance);
            if(canCalculateBalance == false) throw new InvalidOperationException("This code should be unreachable!");
            if(UnityEngine.Random.value > bBalance)
                return RandomInRange(aFrom, aTo);

            return RandomInRange(bFrom, bTo);
        }

        /// <summary>
        /// Pick a value from one of the ranges. The ranges' length affect the balance.
        /// Try to pick from B when length of A is 1, and A 2 (dice roll).
        /// </summary>
        /// <param name="preferB">Prefer 'b' if 'a' was zero in length.</param>
        public static int RandomInTwoRanges(int aFrom, int aToNonInclusive, int bFromNonInclusive, int bTo, bool preferB) {
            //Make sure ranges are positive or zero. If 'from' is greater than 'toNonInclusive',
            //length becomes negative, which causes this algorithm to break.
            aToNonInclusive = Mathf.Max(aToNonInclusive, aFrom); 
            // Each range is clamped to non-negative length rather than swapped, so an inverted
            // range collapses to empty.
            bFromNonInclusive = Mathf.Min(bFromNonInclusive, bTo);

            // The A range is [aFrom, aToNonInclusive - 1] and the B range is [bFromNonInclusive +
            // 1, bTo]. For example, A = (1, 3) yields 1 or 2.
            float lengthA = aToNonInclusive - aFrom; //'toNonInclusive' needs the '+1' to become exclusive
            float lengthB = bTo - bFromNonInclusive; //'fromNonInclusive' needs the '-1' to become exclusive
            // Exact comparison is enough here because both lengths come from whole integers.
            bool zeroA = lengthA == 0f;
            bool zeroB = lengthB == 0f;

            if(zeroA && zeroB)
                return preferB ? bTo : aFrom;
            if(zeroA)
                return RandomInRange(bFromNonInclusive + 1, bTo);
            if(zeroB)
                return RandomInRange(aFrom, aToNonInclusive - 1);

            float bBalance;
            bool canCalculateBalance = MathTools.TryGetBalance(lengthA, lengthB, out bBalance);
            if(canCalculateBalance == false) throw new InvalidOperationException("This code should be unreachable!");
            // The same weighting as the float version: B's share of the total length sets the
            // chance of picking B.
            if(UnityEngine.Random.value > bBalance)
                return RandomInRange(aFrom, aToNonInclusive - 1);

            return RandomInRange(bFromNonInclusive + 1, bTo);
        }

        /// <summary>
        /// Pick a value from one of the ranges. The ranges' length affect the balance.
        /// Try to pick from B when length of A is 1, and A 2 (dice roll).
        /// </summary>
        /// <param name="preferB">Prefer 'b' if 'a' was zero in length.</param>
        public static float RandomInTwoRanges(float aFrom, float aTo, float bFrom, float bTo, int hashX, int hashY, bool preferB) {
            // This is the hashed twin of the float version. 'hashX' chooses the range and 'hashY'
            // chooses the value inside it.
            if(aTo < aFrom) {
                float temp = aFrom;
                aFrom = aTo;
                aTo = temp;
            }
            if(bTo < bFrom) {
                float temp = bFrom;
                bFrom = bTo;
                bTo = temp;
            }
            float lengthA = aTo - aFrom;
            float lengthB = bTo - bFrom;

            bool zeroA = Mathf.Approximately(lengthA, 0f);
            bool zeroB = Mathf.Approximately(lengthB, 0f);
            if(zeroA && zeroB)
                return preferB ? bTo : aFrom;
            if(zeroA)
                return RandomInRange(bFrom, bTo, hashX);
            if(zeroB)
                return RandomInRange(aFrom, aTo, hashX);

            float bBalance;
            bool canCalculateBalance = MathTools.TryGetBalance(lengthA, lengthB, out bBalance);
            if(canCalculateBalance == false) throw new InvalidOperationException("This code should be unreachable!");
            // The choice of range and the value within it come from separate hashes, so they are
            // not tied to each other.
            if(RandomInRange(0f, 1f, hashX) > bBalance)
                return RandomInRange(aFrom, aTo, hashY);

            return RandomInRange(bFrom, bTo, hashY);
        }

        /// <summary>
        /// Pick a value from one of the ranges. The ranges' length affect the balance.
        /// Try to pick from B when length of A is 1, and A 2 (dice roll).
        /// </summary>
        /// <param name="preferB">Prefer 'b' if 'a' was zero in length.</param>
        public static int RandomInTwoRanges(int aFrom, int aToNonInclusive, int bFromNonInclusive, int bTo, int hashX, int hashY, bool preferB) {
            //Make sure ranges are positive or zero. If 'from' is greater than 'toNonInclusive',
            //length becomes negative, which causes this algorithm to break.
            aToNonInclusive = Mathf.Max(aToNonInclusive, aFrom);
            // Each range is clamped to non-negative length rather than swapped, so an inverted
            // range collapses to empty.
            bFromNonInclusive = Mathf.Min(bFromNonInclusive, bTo);

            float lengthA = aToNonInclusive - aFrom; //'toNonInclusive' needs the '+1' to become exclusive
            float lengthB = bTo - bFromNonInclusive; //'fromNonInclusive' needs the '-1' to become exclusive
            bool zeroA = lengthA == 0f;
            bool zeroB = lengthB == 0f;

            if(zeroA && zeroB)
                return preferB ? bTo : aFrom;
            if(zeroA)
                return RandomInRange(bFromNonInclusive + 1, bTo, hashX);
            if(zeroB)
                return RandomInRange(aFrom, aToNonInclusive - 1, hashX);

            float bBalance;
            bool canCalculateBalance = MathTools.TryGetBalance(lengthA, lengthB, out bBalance);
            if(canCalculateBalance == false) throw new InvalidOperationException("This code should be unreachable!");
            // 'hashX' chooses between A and B by length share, and 'hashY' then picks the value
            // inside the chosen range.
            if(RandomInRange(0f, 1f, hashX) > bBalance)
                return RandomInRange(aFrom, aToNonInclusive - 1, hashY);

            return RandomInRange(bFromNonInclusive + 1, bTo, hashY);
        }

        /// <summary>
        /// The enum's order matches the order of the rows in 'noiseTable', because the enum value
        /// is used as the row index.
        /// </summary>
        public enum BuiltinLookupTable {
            A,
            B,
            C
        }
        /// <summary>
        /// Gradient index tables for the noise functions. The 2D and 3D code reads index sums up to
        /// about 256 plus the largest byte, so each row has to stay longer than 256 entries.
        /// </summary>
        static readonly byte[][] noiseTable = {
            //BuiltinLookupTable.A
            new byte[] {
                19, 218,  63,  16, 226,  39,  90,  5,   3, 196, 129,   7, 117, 179, 249, 158, 244, 175, 195,  66,   8, 251, 221, 55,  41, 153,   4, 125, 154, 135, 193, 208, 25, 131, 138, 184, 233, 207,  96, 173, 10, 109, 204, 176, 124, 23,  68,  71,  62,  87,  13, 235,  14, 164, 228, 224, 47,  65, 79,  38, 161, 236, 199, 121, 32, 43, 144, 29,  
                51, 120, 171,  18,  84,  21, 210,  88, 198, 192,  74, 239,  69,   0,  20, 147,  21,  76,  46, 136, 122, 234, 85, 206, 167, 148, 206,  33, 106, 212, 151, 197,  58,  32, 177, 186,  91, 190, 217,   1, 205, 104, 149, 152, 143, 168, 26,  60,  95, 245,  52,  49, 128, 146, 160, 119, 242, 61,  24, 202, 113, 124, 225, 110, 132, 201, 184, 99, 165, 34,  35, 169, 
               211,  17, 155, 252, 150,  13, 101, 228, 102, 157, 127, 217, 135, 247, 166, 219, 248, 229,  31, 114, 187, 225, 232,  22, 139, 113,   2,  11, 172, 203,  42,  82,  30, 185, 162, 165, 156, 181, 107, 141, 176,   2, 133, 130, 209, 159, 173, 132, 255, 142,  37,  27, 194, 137, 238, 191, 145, 214,   9, 180, 178, 115, 116, 250,  36,  98, 236,  77, 231,  94, 182, 
               241, 183, 170, 140, 230, 216,  72, 247,  44,  73,  54, 112, 195, 200,  50,  57, 103, 220, 126,  15,  92, 253,  28, 123, 163, 111,  10, 243, 246, 237,   6, 188, 154, 189,  83, 214, 143, 222, 240, 254, 213,  80, 223, 118,  40,  19, 218,  63,  16, 226,  39,  90,  5,   3, 196, 129,   7, 117, 179, 249, 158, 244, 175, 195,  66,   8, 251, 221, 55,  41, 153,   
                 4, 125, 154, 135, 193, 208, 25, 131, 138, 184, 233, 207,  96, 173,  10, 109, 204, 176, 124, 23,  68,  71,  62,  87,  13, 235,  14, 164, 228, 224,  47,  65,  79,  38, 161, 236, 199, 121,  32,  43, 144,  29,  51, 120, 171,  18,  84,  21, 210,  88, 198, 192,  74, 239,  69,   0,  20, 147,  21,  76,  46, 136, 122, 234,  85,  206, 167, 148, 206,  33, 
               106, 212, 151, 197,  58,  32, 177, 186,  91, 190, 217,   1, 205, 104, 149, 152, 143, 168,  26,  60,  95, 245,  52,  49, 128, 146, 160, 119, 242,  61,  24, 202, 113, 124, 225, 110, 132, 201, 184,  99, 165,  34,  35, 169, 211,  17, 155, 252, 150,  13, 101, 228, 102, 157, 127, 217, 135, 247, 166, 219, 248, 229,  31, 114, 187, 
               225, 232,  22, 139, 113,   2,  11, 172, 203,  42,  82,  30, 185, 162, 165, 156, 181, 107, 141, 176,   2, 133, 130, 209, 159, 173, 132, 255, 142,  37,  27, 194, 137, 238, 191, 145, 214,   9, 180, 178, 115, 116, 250,  36,  98, 236,  77, 231,  94, 182, 241, 183, 170, 140, 230, 216,  72, 247,  44,  73,  54, 112, 195, 200,  50,  57, 103, 220, 
               126,  15,  92, 253,  28, 123, 163, 111,  10, 243, 246, 237,   6, 188, 154, 189,  83, 214, 143, 222, 240, 254, 213,  80, 223, 118,  40,
            },
            //BuiltinLookupTable.B
            new byte[] {
               207,   7, 233,  67, 240,  96,  16,  69,  98,  79, 136, 220,  37,  74,  82, 128, 245, 219, 108, 117,  21,  53, 147, 187, 135,  35,  12,  14,   6,  31, 213, 246,  26, 107, 239, 235,  59,   9,  23, 238, 105, 247, 143, 133,  43, 243,  88,  41, 251,  64, 114,  30,  28, 221, 222, 100,
               142, 204,  86, 183,  81, 199,  31,  91,  32,  20, 246,  80,  65, 177,  97, 150, 179, 160, 217,  45,  50, 155, 163, 209,  70, 232, 121, 198, 102, 134, 228,  12, 216, 116,  93,  95,  87, 112,  38,   3,  39, 188,  64,
               248,  72,  90, 104,  62, 186,  72, 224, 146, 124,  68, 169, 122,  76, 145, 195, 111, 109,  46, 235, 113, 223,  29,  99,   8,  94,  24,  44, 172, 113, 101,  71, 161, 146,   2, 110, 231,   4, 241,  42,  58, 131,
               236, 244,  34,  83,  57, 202,  23, 115, 215,  53,  25, 229, 129, 174, 176, 168, 193, 119,  84, 120,  13,  77,  73, 153, 171, 185, 143,  11,  85,  49, 227, 137, 149, 250, 135, 157, 226,  20, 124, 190, 127,  60, 194,  48,  42,
               180,  89, 175, 105, 125, 253, 126, 182, 152, 242, 227,  83, 191,  56,  17, 254,  55, 139, 212,  61,   1,  47, 164, 138,  27,  36, 196,  40,  66, 106,  54, 210, 255,   1, 249,  18, 132, 165, 201,  94, 158,
               154, 234, 252,  10, 224,  92, 166, 130,  52, 218, 230,  75, 216, 238,  51,  33, 205,  15, 140, 141,  19,  61, 123,   5, 102,   0, 118, 206,  78,
               207,   7, 233,  67, 240,  96,  16,  69,  98,  79, 136, 220,  37,  74,  82, 128, 245, 219, 108, 117,  21,  53, 147, 187, 135,  35,  12,  14,   6,  31, 213, 246,  26, 107, 239, 235,  59,   9,  23, 238, 105, 247, 143, 133,  43, 243,  88,  41, 251,  64, 114,  30,  28, 221, 222, 100,
               142, 204,  86, 183,  81, 199,  31,  91,  32,  20, 246,  80,  65, 177,  97, 150, 179, 160, 217,  45,  50, 155, 163, 209,  70, 232, 121, 198, 102, 134, 228,  12, 216, 116,  93,  95,  87, 112,  38,   3,  39, 188,  64,
               248,  72,  90, 104,  62, 186,  72, 224, 146, 124,  68, 169, 122,  76, 145, 195, 111, 109,  46, 235, 113, 223,  29,  99,   8,  94,  24,  44, 172, 113, 101,  71, 161, 146,   2, 110, 231,   4, 241,  42,  58, 131,
               236, 244,  34,  83,  57, 202,  23, 115, 215,  53,  25, 229, 129, 174, 176, 168, 193, 119,  84, 120,  13,  77,  73, 153, 171, 185, 143,  11,  85,  49, 227, 137, 149, 250, 135, 157, 226,  20, 124, 190, 127,  60, 194,  48,  42,
               180,  89, 175, 105, 125, 253, 126, 182, 152, 242, 227,  83, 191,  56,  17, 254,  55, 139, 212,  61,   1,  47, 164, 138,  27,  36, 196,  40,  66, 106,  54, 210, 255,   1, 249,  18, 132, 165, 201,  94, 158,
               154, 234, 252,  10, 224,  92, 166, 130,  52, 218, 230,  75, 216, 238,  51,  33, 205,  15, 140, 141,  19,  61, 123,   5, 102,   0, 118, 206,  78,
            },
            //BuiltinLookupTable.C
            new byte[] {
                3,  87,  92, 197, 204, 251, 112,  18, 163, 240, 144, 175,  14,  54,   2, 158, 134, 137, 129, 154,  80,  45,  81, 230, 106,  34, 114, 132, 145, 104, 227, 114,  10, 187, 166, 110, 211, 163, 118, 186, 237, 153, 151,  88,  21, 155,   9,  70, 141,  50, 135,  66,  86, 214, 155, 143,
               113, 203, 188,  44, 152,  17,  46,  27,  84, 100, 173,  22,  29,  76, 125,  99, 244,  65, 157,   0,  95,  67,  15, 171, 215, 218, 210, 235, 161, 126, 162,  55, 119, 115, 195, 213, 226, 185,  52, 127,  91,  12, 179, 191,  36, 176, 199,  11,  62, 166, 232, 169, 102, 236,  90,  83, 222, 131,
               216, 147, 167,  39, 168, 224, 194,  28,  13, 125, 233,  98,  59,  40,  97, 181, 254, 103,  42,  89, 206, 180,  69,  78, 238,  81, 108, 148,  96, 252,  40,  43,  35,  60, 174, 207, 243, 136, 200, 196,  20,  38,  51,  10, 133, 208, 172,  93,   4,  16, 117,   1,  24,  92,  75, 247,  57, 182,
               183,  61, 103, 164,  47, 144,  41, 160, 248, 120, 249,  49,  19, 109,  26, 138,  58, 111, 140, 121, 178,   6,  79, 116, 123, 170,  31,   5, 150, 159,  63,  94, 189, 229, 177, 77,  53,  56,  48,  73, 255,  32,  68, 149,  25,  21, 101,  51,  64,  23, 146,  33, 185, 174,  85,  29, 130,  82,
               37, 105, 156,  72,  70,   7,   8, 142, 184, 245, 128, 225, 122, 241,  73, 133,  74,  62,  32, 122, 107, 219, 139, 192, 221, 202,  3,  87,  92, 197, 204, 251, 112,  18, 163, 240, 144, 175,  14,  54,   2, 158, 134, 137, 129, 154,  80,  45,  81, 230, 106,  34, 114, 132, 145, 104, 227, 114,
               10, 187, 166, 110, 211, 163, 118, 186, 237, 153, 151,  88,  21, 155,   9,  70, 141,  50, 135,  66,  86, 214, 155, 143, 113, 203, 188,  44, 152,  17,  46,  27,  84, 100, 173,  22,  29,  76, 125,  99, 244,  65, 157,   0,  95,  67,  15, 171, 215, 218, 210, 235, 161, 126, 162,  55, 119, 115,
               195, 213, 226, 185,  52, 127,  91,  12, 179, 191,  36, 176, 199,  11,  62, 166, 232, 169, 102, 236,  90,  83, 222, 131, 216, 147, 167,  39, 168, 224, 194,  28,  13, 125, 233,  98,  59,  40,  97, 181, 254, 103,  42,  89, 206, 180,  69,  78, 238,  81, 108, 148,  96, 252,  40,  43,  35,
               60, 174, 207, 243, 136, 200, 196,  20,  38,  51,  10, 133, 208, 172,  93,   4,  16, 117,   1,  24,  92,  75, 247,  57, 182, 183,  61, 103, 164,  47, 144,  41, 160, 248, 120, 249,  49,  19, 109,  26, 138,  58, 111, 140, 121, 178,   6,  79, 116, 123, 170,  31,   5, 150, 159,  63,  94, 189,
               229, 177, 77,  53,  56,  48,  73, 255,  32,  68, 149,  25,  21, 101,  51,  64,  23, 146,  33, 185, 174,  85,  29, 130,  82,  37, 105, 156,  72,  70,   7,   8, 142, 184, 245, 128, 225, 122, 241, 73, 133,  74,  62,  32, 122, 107, 219, 139, 192, 221, 202,
            },
        };

        /// <summary>
        /// Gets the Simplex noise value at coordinate
        /// </summary>
        public static float Simplex(Vector3 vector3, RandomTools.BuiltinLookupTable lookupTable) {
            return Simplex(vector3, RandomTools.noiseTable[ (int) lookupTable]);
        }

        /// <summary>
        /// Gets the Simplex noise value at coordinate
        /// </summary>
        public static float Simplex(Vector2 vector2, RandomTools.BuiltinLookupTable lookupTable) {
            return Simplex(vector2, RandomTools.noiseTable[ (int) lookupTable]);
        }

        /// <summary>
        /// Gets the Simplex noise value at coordinate
        /// </summary>
        public static float Simplex(float x, RandomTools.BuiltinLookupTable lookupTable) {
            return Simplex(x, RandomTools.noiseTable[ (int) lookupTable]);
        }

        /// <summary>
        /// Gets the Simplex noise value at coordinate
        /// </summary>
        public static float Simplex(Vector3 vector3, byte[] lookupTable) {
            return Simplex(vector3.x, vector3.y, vector3.z, lookupTable);
        }

        /// <summary>
        /// Gets the Simplex noise value at coordinate
        /// </summary>
        public static float Simplex(Vector2 vector2, byte[] lookupTable) {
            return Simplex(vector2.x, vector2.y, lookupTable);
        }

        /// <summary>
        /// This rounds toward negative infinity. Negative whole numbers land one cell too low, and
        /// a cast to int would truncate toward zero instead.
        /// </summary>
        static int FastFloor(float x) {
            return x > 0 ? (int) x : (int) x - 1;
        }

        /// <summary>
        /// Unlike the % operator, the result here is never negative. For example, Mod(-1, 256) is
        /// 255.
        /// </summary>
        static int Mod(int x, int m) {
            int a = x % m;
            return a < 0 ? a + m : a;
        }

        /// <summary>
        /// Gets the Simplex noise value at coordinate
        /// </summary>
        public static float Simplex(float x, byte[] lookupTable) {
            // The point lies between the integer lattice points i0 and i1, and x0 and x1 are its
            // offsets from each of them.
            int i0 = FastFloor(x);
            int i1 = i0 + 1;
            float x0 = x - i0;
            float x1 = x0 - 1.0f;

            float n0, n1;

            float t0 = 1.0f - x0*x0;
            t0 *= t0;
            // Masking with 0xff keeps negative or large lattice indices inside the first 256
            // entries of the table.
            n0 = t0 * t0 * grad(lookupTable[i0 & 0xff], x0);

            float t1 = 1.0f - x1*x1;
            t1 *= t1;
            n1 = t1 * t1 * grad(lookupTable[i1 & 0xff], x1);

            // This scale factor keeps the 1D output within about [-1, 1].
            return 0.395f * (n0 + n1);
        }

        /// <summary>
        /// Gets the Simplex noise value at coordinates
        /// </summary>
        public static float Simplex(float x, float y, byte[] lookupTable) {
            float n0, n1, n2; // Noise contributions from the three corners
            float F2 = 0.366025403f; // 2D skew factor
            float G2 = 0.211324865f; // 2D unskew factor
            // Skewing turns the triangle grid into square cells, so the floor of the skewed
            // coordinates finds the cell.
            float s = (x + y) * F2; // Hairy factor for 2D
            float xs = x + s;
            float ys = y + s;
            int i = FastFloor(xs);
            int j = FastFloor(ys);

            float t = (i + j) * G2;
            float X0 = i - t; // Unskew the cell origin back to (x,y) space
            float Y0 = j - t;
            float x0 = x - X0; // The x,y distances from the cell origin
            float y0 = y - Y0;

            // For the 2D case, the simplex shape is an equilateral triangle.
            // Determine which simplex we are in.
            int i1, j1; // Offsets for second (middle) corner of simplex in (i,j) coords
            if(x0>y0) { // lower triangle, XY order: (0,0)->(1,0)->(1,1)
                i1=1; j1=0;
            } else { // upper triangle, YX order: (0,0)->(0,1)->(1,1)
                i1=0; j1=1;
            }

            // A step of (1,0) in (i,j) means a step of (1-c,-c) in (x,y), and
            // a step of (0,1) in (i,j) means a step of (-c,1-c) in (x,y), where
            // c = (3-sqrt(3))/6

            float x1 = x0 - i1 + G2; // Offsets for middle corner in (x,y) unskewed coords
            float y1 = y0 - j1 + G2;
            float x2 = x0 - 1.0f + 2.0f * G2; // Offsets for last corner in (x,y) unskewed coords
            float y2 = y0 - 1.0f + 2.0f * G2;

            // Work out the hashed gradient indices of the three simplex corners
            int ii = Mod(i, 256);
            int jj = Mod(j, 256);

            // Calculate the contribution from the three corners
            float t0 = 0.5f - x0 * x0 - y0 * y0;
            // A corner more than its radius away adds nothing, which prevents seams between cells.
            if(t0 < 0.0f) 
                n0 = 0.0f;
            else {
                t0 *= t0;
                n0 = t0 * t0 * grad(lookupTable[ii + lookupTable[jj]], x0, y0);
            }
            float t1 = 0.5f - x1*x1 - y1*y1;
            if(t1 < 0.0f)
                n1 = 0.0f;
            else {
                t1 *= t1;
                n1 = t1 * t1 * grad(lookupTable[ii + i1 + lookupTable[jj + j1]], x1, y1);
            }

            float t2 = 0.5f - x2 * x2 - y2 * y2;
            if(t2 < 0.0f)
                n2 = 0.0f;
            else {
                t2 *= t2;
                n2 = t2 * t2 * grad(lookupTable[ii + 1 + lookupTable[jj + 1]], x2, y2);
            }

            // This scale factor keeps the 2D output within about [-1, 1].
            return 40.0f * (n0 + n1 + n2);
        }

        /// <summary>
        /// Gets the Simplex noise value at coordinates
        /// </summary>
        public static float Simplex(float x, float y, float z, byte[] lookupTable) {
            float n0, n1, n2, n3; // Noise contributions from the four corners

            // In 3D the skew factor is 1/3 and the unskew factor is 1/6.
            float F3 = 0.33333334f;
            float G3 = 0.16666667f;

            float s = (x + y + z) * F3; // Very nice and simple skew factor for 3D
            float xs = x + s;
            float ys = y + s;
            float zs = z + s;
            int i = FastFloor(xs);
            int j = FastFloor(ys);
            int k = FastFloor(zs);

            float t = (i + j + k) * G3;
            float X0 = i - t; // Unskew the cell origin back to (x,y) space
            float Y0 = j - t;
            float Z0 = k - t;
            float x0 = x - X0; // The x,y distances from the cell origin
            float y0 = y - Y0;
            float z0 = z - Z0;

            // For the 3D case, the simplex shape is a slightly irregular tetrahedron.
            // Determine which simplex we are in.
            int i1, j1, k1; // Offsets for second corner of simplex in (i,j,k) coords
            int i2, j2, k2; // Offsets for third corner of simplex in (i,j,k) coords

            // Ordering the three offsets picks one of six tetrahedra. Its second and third corners
            // step along the largest axis first, then the next.
            if(x0 >= y0) {
                if(y0 >= z0) {
                    i1=1; j1=0; k1=0; i2=1; j2=1; k2=0; // X Y Z order
                } else if(x0 >= z0) {
                    i1=1; j1=0; k1=0; i2=1; j2=0; k2=1; // X Z Y order
                } else {
                    i1=0; j1=0; k1=1; i2=1; j2=0; k2=1; // Z X Y order
                }
            } else { // x0<y0
                if(y0 < z0) {
                    i1=0; j1=0; k1=1; i2=0; j2=1; k2=1; // Z Y X order
                } else if(x0 < z0) { 
                    i1=0; j1=1; k1=0; i2=0; j2=1; k2=1; // Y Z X order
                } else {
                    i1=0; j1=1; k1=0; i2=1; j2=1; k2=0; // Y X Z order
                }
            }

            // A step of (1,0,0) in (i,j,k) means a step of (1-c,-c,-c) in (x,y,z),
            // a step of (0,1,0) in (i,j,k) means a step of (-c,1-c,-c) in (x,y,z), and
            // a step of (0,0,1) in (i,j,k) means a step of (-c,-c,1-c) in (x,y,z), where
            // c = 1/6.

            float x1 = x0 - i1 + G3; // Offsets for second corner in (x,y,z) coords
            float y1 = y0 - j1 + G3;
            float z1 = z0 - k1 + G3;
            float x2 = x0 - i2 + 2.0f * G3; // Offsets for third corner in (x,y,z) coords
            float y2 = y0 - j2 + 2.0f * G3;
            float z2 = z0 - k2 + 2.0f * G3;
            float x3 = x0 - 1.0f + 3.0f * G3; // Offsets for last corner in (x,y,z) coords
            float y3 = y0 - 1.0f + 3.0f * G3;
            float z3 = z0 - 1.0f + 3.0f * G3;

            // Work out the hashed gradient indices of the four simplex corners
            int ii = Mod(i, 256);
            int jj = Mod(j, 256);
            int kk = Mod(k, 256);

            // Calculate the contribution from the four corners
            float t0 = 0.6f - x0 * x0 - y0 * y0 - z0 * z0;
            if(t0 < 0.0f)
                n0 = 0.0f;
            else {
                t0 *= t0;
                n0 = t0 * t0 * grad(lookupTable[ii + lookupTable[jj + lookupTable[kk]]], x0, y0, z0);
            }
            float t1 = 0.6f - x1*x1 - y1*y1 - z1*z1;
            if(t1 < 0.0f)
                n1 = 0.0f;
            else {
                t1 *= t1;
                n1 = t1 * t1 * grad(lookupTable[ii + i1 + lookupTable[jj + j1 + lookupTable[kk + k1]]], x1, y1, z1);
            }
            float t2 = 0.6f - x2*x2 - y2*y2 - z2*z2;
            if(t2 < 0.0f)
                n2 = 0.0f;
            else {
                t2 *= t2;
                n2 = t2 * t2 * grad(lookupTable[ii + i2 + lookupTable[jj + j2 + lookupTable[kk + k2]]], x2, y2, z2);
            }
            float t3 = 0.6f - x3*x3 - y3*y3 - z3*z3;
            if(t3 < 0.0f)
                n3 = 0.0f;
            else {
                t3 *= t3;
                n3 = t3 * t3 * grad(lookupTable[ii + 1 + lookupTable[jj + 1 + lookupTable[kk + 1]]], x3, y3, z3);
            }
            // Add contributions from each corner to get the final noise value.
            // The result is scaled to return values in the interval [-1,1].
            return 32.0f * (n0 + n1 + n2 + n3);
        }

        /// <summary>
        /// The lower 4 bits choose a slope from ±1 to ±8.
        /// </summary>
        static float grad(int hash, float x) {
            int h = hash & 15;
            float grad = 1.0f + (h & 7);
            if((h & 8) != 0) grad = -grad;
            return (grad * x);
        }

        static float grad(int hash, float x, float y) {
            // Eight gradient directions that mix one axis with twice the other.
            int h = hash & 7;
            float u = h<4 ? x : y;
            float v = h<4 ? y : x;
            return ((h&1)!= 0 ? -u : u) + ((h&2)!= 0 ? -2.0f*v : 2.0f*v);
        }

        static float grad(int hash, float x, float y, float z) {
            int h = hash & 15; // Convert lower 4 bits of hash into 12 simple gradient directions
            float u = h<8 ? x : y;
            float v = h<4 ? y : h==12 || h==14 ? x : z;
            return ((h&1)!=0 ? -u : u) + ((h&2)!=0 ? -v : v);
        }

        /// <summary>
        /// This four-argument overload is not called by the noise functions above.
        /// </summary>
        static float grad(int hash, float x, float y, float z, float t) {
            int h = hash & 31;
            float u = h<24 ? x : y;
            float v = h<16 ? y : z;
            float w = h<8 ? z : t;
            return ((h&1) != 0 ? -u : u) + ((h&2) != 0 ? -v : v) + ((h&4) != 0 ? -w : w);
        }
    }
}
