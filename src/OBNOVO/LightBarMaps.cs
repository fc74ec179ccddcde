/*
 * Maps a lightbar model name or a manufacturer code to code positions and module layouts. The four
 * colour-position getters take the model string, start from that model's LEDPos value and add a
 * fixed offset (front 0, back 1, corner 2, alley 3). Each result lines up with the matching colour
 * field of that model's code-structure enum. GetCableExit reads its index straight from the
 * code-structure enum. GetLightbarType sorts a manufacturer code by one letter, and
 * GetW3LightbarTypeCheck builds the module list for a module-count string. Model or layout strings
 * that are not recognised throw ArgumentException.
 */
using System;
using System.Collections.Generic;

namespace OBNOVO
{
    internal class LightBarMaps
    {
        // 각 모델에 대한 프론트 색상 위치 맵
        public static int GetFrontColorPos(string input)
        {
            // The match is exact and case-sensitive. "Raiden" or "RAIDEN " with a trailing space
            // falls to the default case and throws.
            switch (input)
            {
                case "RAIDEN":
                    // With Raiden LEDPos 4 the front position is 4, which equals
                    // RaidenCodeStructure.FrontColor. With SilverBlade LEDPos 5 it is 5, which
                    // equals SilverBladeCodeStructure.FrontColor.
                    return (int)RaidenMaps.LEDPos;
                case "SILVERBLADE":
                    return (int)SilverBladeMaps.LEDPos;
                default:
                    throw new ArgumentException("Invalid input");
            }
        }

        // 각 모델에 대한 뒷쪽 색상 위치 맵
        public static int GetBackColorPos(string input)
        {
            switch (input)
            {
                case "RAIDEN":
                    // Offset +1: Raiden gives 5 (RearColor 5) and SilverBlade gives 6 (RearColor
                    // 6). The colour fields must stay consecutive in both enums for these sums to
                    // keep matching.
                    return ((int)RaidenMaps.LEDPos) + 1;
                case "SILVERBLADE":
                    return ((int)SilverBladeMaps.LEDPos) + 1;
                default:
                    throw new ArgumentException("Invalid input");
            }
        }

        // 각 모델에 대한 코너 색상 위치 맵
        public static int GetCornerColorPos(string input)
        {
            switch (input)
            {
                case "RAIDEN":
                    // Offset +2: Raiden gives 6 and SilverBlade gives 7, each equal to that
                    // model's CornerColor value.
                    return ((int)RaidenMaps.LEDPos) + 2;
                case "SILVERBLADE":
                    return ((int)SilverBladeMaps.LEDPos) + 2;
                default:
                    throw new ArgumentException("Invalid input");
            }
        }

        // 각 모델에 대한 앨리 색상 위치 맵
        public static int GetAlleyColorPos(string input)
        {
            switch (input)
            {
                case "RAIDEN":
                    // Offset +3: Raiden gives 7 and SilverBlade gives 8, each equal to that
                    // model's AlleyColor value.
                    return ((int)RaidenMaps.LEDPos) + 3;
                case "SILVERBLADE":
                    return ((int)SilverBladeMaps.LEDPos) + 3;
                default:
                    throw new ArgumentException("Invalid input");
            }
        }

        // 케이블 출구 맵
        public static int GetCableExit(string input)
        {
            switch (input)
            {
                case "RAIDEN":
                    // Unlike the colour getters, this reads the code-structure enum rather than
                    // LEDPos. Both models give 12.
                    return ((int)RaidenCodeStructure.CableExit);
                case "SILVERBLADE":
                    return ((int)SilverBladeCodeStructure.CableExit);
                default:
                    throw new ArgumentException("Invalid input");
            }
        }

        // 모델별 라이트바 타입 맵
        public static string GetLightbarType(string manCode)
        {
            // All spaces are removed before splitting on '-'. For example, "X - S1" becomes ["X",
            // "S1"]. The code needs at least one '-' and a non-empty second segment, or the
            // indexing below throws IndexOutOfRangeException.
            string[] stringParts = manCode.Replace(" ", "").Split('-');
            // Only the first character of the second segment decides the type, and the comparison
            // is case-sensitive. In the "X - S1" example that character is 'S', so the result is
            // "1".
            switch (stringParts[1][0])
            {
                case 'T':
                    return "0"; // Television : Windshield mounted, TT
                case 'S':
                    return "1"; // STD : Deck mounted, STD
                case 'R':
                    return "2"; // Raider : Windshield mounted, RDC
                default:
                    // W3 Special Cases
                    if(stringParts[0]== "W3")
                    {
                        return "3"; //  W3
                    }
                    return "4"; // Untyped : Projector, DFC
            }
        }

        // 각 라이트바 타입과 모델에 대한 모듈 리스트
        public static List<LightbarModules> GetW3LightbarTypeCheck(string input)
        {
            // A new list is built on every call, so callers may change it freely. Only "2M", "4M",
            // "5M", "6M" and "7M" are accepted; anything else, such as "3M", throws.
            var output = new List<LightbarModules>();

            switch (input)
            {
                case "2M":
                    // In 2M only FL1 and FL2 get their own output pairs. The other six entries
                    // share {41, 420}, and all eight 4M entries carry that same pair.
                    output.Add(new LightbarModules() { MapID = 1, Name = "FL1", Output = new[] { 0, 7 } });
                    output.Add(new LightbarModules() { MapID = 2, Name = "FL2", Output = new[] { 15, 14 } });
                    output.Add(new LightbarModules() { MapID = 3, Name = "F6", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 4, Name = "F7", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 5, Name = "R1", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 6, Name = "R2", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 7, Name = "R6", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 8, Name = "R7", Output = new[] { 41, 420 } });
                    return output;
                case "4M":
                    output.Add(new LightbarModules() { MapID = 1, Name = "FL1", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 2, Name = "FL2", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 3, Name = "F6", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 4, Name = "F7", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 5, Name = "R1", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 6, Name = "R2", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 7, Name = "R6", Output = new[] { 41, 420 } });
                    output.Add(new LightbarModules() { MapID = 8, Name = "R7", Output = new[] { 41, 420 } });
                    return output;
                case "5M":
                    output.Add(new LightbarModules() { MapID = 1, Name = "F1", Output = new[] { 0, 7 } });
                    output.Add(new LightbarModules() { MapID = 2, Name = "F2", Output = new[] { 15, 14 } });
                    output.Add(new LightbarModules() { MapID = 3, Name = "F3", Output = new[] { 13, 12 } });
                    output.Add(new LightbarModules() { MapID = 4, Name = "F6", Output = new[] { 33, 32 } });
                    output.Add(new LightbarModules() { MapID = 5, Name = "F7", Output = new[] { 31, 30 } });
                    output.Add(new LightbarModules() { MapID = 6, Name = "R1", Output = new[] { 9, 11 } });
                    output.Add(new LightbarModules() { MapID = 7, Name = "R2", Output = new[] { 10, 8 } });
                    output.Add(new LightbarModules() { MapID = 8, Name = "R3", Output = new[] { 6, 4 } });
                    output.Add(new LightbarModules() { MapID = 9, Name = "R6", Output = new[] { 28, 26  } });
                    output.Add(new LightbarModules() { MapID = 10, Name = "R7", Output = new[] { 24, 22 } });
                    // MapID jumps from 10 to 18 here. The six single-output entries keep IDs 18 to
                    // 23 in 5M, 6M and 7M, while the two-output sequence ends at 10, 12 and 14
                    // respectively. Output arrays may hold one value or two, so readers must not
                    // assume a fixed length.
                    output.Add(new LightbarModules() { MapID = 18, Name = "FLC", Output = new[] { 2 } });
                    output.Add(new LightbarModules() { MapID = 19, Name = "RLC", Output = new[] { 3 } });
                    output.Add(new LightbarModules() { MapID = 20, Name = "LAL", Output = new[] { 5 } });
                    output.Add(new LightbarModules() { MapID = 21, Name = "FRC", Output = new[] { 20 } });
                    output.Add(new LightbarModules() { MapID = 22, Name = "RRC", Output = new[] { 21 } });
                    output.Add(new LightbarModules() { MapID = 23, Name = "RAL", Output = new[] { 23 } });
                    return output;
                case "6M":
                    output.Add(new LightbarModules() { MapID = 1, Name = "F1", Output = new[] { 0, 7 } });
                    output.Add(new LightbarModules() { MapID = 2, Name = "F2", Output = new[] { 15, 14 } });
                    output.Add(new LightbarModules() { MapID = 3, Name = "F3", Output = new[] { 13, 12 } });
                    output.Add(new LightbarModules() { MapID = 4, Name = "F5", Output = new[] { 18, 25 } });
                    output.Add(new LightbarModules() { MapID = 5, Name = "F6", Output = new[] { 33, 32 } });
                    output.Add(new LightbarModules() { MapID = 6, Name = "F7", Output = new[] { 31, 30 } });
                    output.Add(new LightbarModules() { MapID = 7, Name = "R1", Output = new[] { 9, 11 } });
                    output.Add(new LightbarModules() { MapID = 8, Name = "R2", Output = new[] { 10, 8 } });
                    output.Add(new LightbarModules() { MapID = 9, Name = "R3", Output = new[] { 6, 4 } });
                    output.Add(new LightbarModules() { MapID = 10, Name = "R5", Output = new[] { 27, 29  } });
                    output.Add(new LightbarModules() { MapID = 11, Name = "R6", Output = new[] { 28, 26  } });
                    output.Add(new LightbarModules() { MapID = 12, Name = "R7", Output = new[] { 24, 22 } });
                    output.Add(new LightbarModules() { MapID = 18, Name = "FLC", Output = new[] { 2 } });
                    output.Add(new LightbarModules() { MapID = 19, Name = "RLC", Output = new[] { 3 } });
                    output.Add(new LightbarModules() { MapID = 20, Name = "LAL", Output = new[] { 5 } });
                    output.Add(new LightbarModules() { MapID = 21, Name = "FRC", Output = new[] { 20 } });
                    output.Add(new LightbarModules() { MapID = 22, Name = "RRC", Output = new[] { 21 } });
                    output.Add(new LightbarModules() { MapID = 23, Name = "RAL", Output = new[] { 23 } });
                    return output;
                case "7M":
                    output.Add(new LightbarModules() { MapID = 1, Name = "F1", Output = new[] { 0, 7 } });
                    output.Add(new LightbarModules() { MapID = 2, Name = "F2", Output = new[] { 15, 14 } });
                    output.Add(new LightbarModules() { MapID = 3, Name = "F3", Output = new[] { 13, 12 } });
                    // The extra "Y48 L" and "Y58 R" entries push later MapIDs up, so F5 is MapID 4
                    // in 6M but 5 here. A MapID identifies a module only within one layout.
                    output.Add(new LightbarModules() { MapID = 4, Name = "Y48 L", Output = new[] { 16, 420 } });
                    output.Add(new LightbarModules() { MapID = 5, Name = "F5", Output = new[] { 18, 25 } });
                    output.Add(new LightbarModules() { MapID = 6, Name = "F6", Output = new[] { 33, 32 } });
                    output.Add(new LightbarModules() { MapID = 7, Name = "F7", Output = new[] { 31, 30 } });
                    output.Add(new LightbarModules() { MapID = 8, Name = "R1", Output = new[] { 9, 11 } });
                    output.Add(new LightbarModules() { MapID = 9, Name = "R2", Output = new[] { 10, 8 } });
                    output.Add(new LightbarModules() { MapID = 10, Name = "R3", Output = new[] { 6, 4 } });
                    output.Add(new LightbarModules() { MapID = 11, Name = "Y58 R", Output = new[] { 17, 420 } });
                    output.Add(new LightbarModules() { MapID = 12, Name = "R5", Output = new[] { 27, 29  } });
                    output.Add(new LightbarModules() { MapID = 13, Name = "R6", Output = new[] { 28, 26  } });
                    output.Add(new LightbarModules() { MapID = 14, Name = "R7", Output = new[] { 24, 22 } });
                    output.Add(new LightbarModules() { MapID = 18, Name = "FLC", Output = new[] { 2 } });
                    output.Add(new LightbarModules() { MapID = 19, Name = "RLC", Output = new[] { 3 } });
                    output.Add(new LightbarModules() { MapID = 20, Name = "LAL", Output = new[] { 5 } });
                    output.Add(new LightbarModules() { MapID = 21, Name = "FRC", Output = new[] { 20 } });
                    output.Add(new LightbarModules() { MapID = 22, Name = "RRC", Output = new[] { 21 } });
                    output.Add(new LightbarModules() { MapID = 23, Name = "RAL", Output = new[] { 23 } });
                    return output;
                default:
                    throw new ArgumentException("Invalid input");
            }
        }

        // 라이트바 클래스
        public class Lightbar
        {
            /// <summary>
            /// Colours are kept as one char per entry. W3Lightbar below uses strings instead and
            /// adds NumModules.
            /// </summary>
            public string Series { get; set; }
            public int LEDCount { get; set; }
            public int Size { get; set; }
            public List<char> FrontColor { get; set; }
            public List<char> RearColor { get; set; }
            public List<char> CornerColor { get; set; }
            public List<char> AlleyColor { get; set; }
            public string CableExit { get; set; }
        }

        // W3 라이트바 클래스
        public class W3Lightbar
        {
            public string Series { get; set; }
            public int LEDCount { get; set; }
            public int Size { get; set; }
            public List<string> FrontColor { get; set; }
            public List<string> RearColor { get; set; }
            public List<string> CornerColor { get; set; }
            public List<string> AlleyColor { get; set; }
            public string CableExit { get; set; }
            public string NumModules { get; set; }
        }

        //  모듈 클래스
        public class LightbarModules
        {
            /// <summary>
            /// The layout lists above number these per layout, with gaps, so the value is not a
            /// list index.
            /// </summary>
            public int MapID { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// In the shown layouts this holds one or two integers.
            /// </summary>
            public int[] Output { get; set; }
        }

        // 라이덴 모델의 코드 구조
        public enum RaidenCodeStructure
        {
            /// <summary>
            /// Each value is a position within a Raiden code. Because LensConfigFront and
            /// LensConfigRear share 3, casting 3 back to this enum cannot tell the two apart, and
            /// ToString may give either name. Positions 9 to 11 have no name.
            /// </summary>
            Version = (int)0,
            Info = (int)1,
            Optics = (int)2,
            LensConfigFront = (int)3,
            LensConfigRear = (int)3,  // 서로 같은 값을 가짐
            FrontColor = (int)4,
            RearColor = (int)5,
            CornerColor = (int)6,
            AlleyColor = (int)7,
            TopLensColor = (int)8,
            CableExit = (int)12
        }

        // 라이덴 모델의 맵 구조
        public enum RaidenMaps
        {
            /// <summary>
            /// This equals RaidenCodeStructure.FrontColor. If the colour fields there move, this
            /// value has to move with them, or every colour getter returns the wrong position.
            /// </summary>
            LEDPos = (int)4,
        }

        // 실버블레이드 모델의 코드 구조
        public enum SilverBladeCodeStructure
        {
            /// <summary>
            /// Here the front and rear lens configs take separate positions, so every colour field
            /// sits one higher than in the Raiden structure. CableExit is still 12.
            /// </summary>
            Version = (int)0,
            Info = (int)1,
            Optics = (int)2,
            LensConfigFront = (int)3,
            LensConfigRear = (int)4,
            FrontColor = (int)5,
            RearColor = (int)6,
            CornerColor = (int)7,
            AlleyColor = (int)8,
            TopLensColor = (int)9,
            CableExit = (int)12
        }

        // 실버블레이드 모델의 맵 구조
        public enum SilverBladeMaps
        {
            /// <summary>
            /// This equals SilverBladeCodeStructure.FrontColor, so the +1 to +3 offsets land on
            /// RearColor, CornerColor and AlleyColor.
            /// </summary>
            LEDPos = (int)5,
        }
    }
}
