/*
 * Holds string constants that name game and cognitive-exercise types, an array that gathers most
 * of them, and a fixed palette of Xamarin.Forms colors. It has no methods and no state beyond
 * these static values, which are built when the type is first used.
 */
using Xamarin.Forms;

namespace RenneDex.Utilities
{
    public class GameUtility
    {
        /// <summary>
        /// Several values here and below end in an underscore, like CognitiveTriviaMathPrefix,
        /// whose name marks it as a prefix rather than a whole type name.
        /// </summary>
        public const string SingleScreenQualifier = "SS";
        public const string FourQTQualifier = "4qt";
        public const string ThreeQTQualifier = "3qt";
        public const string CognitiveTriviaMathPrefix = "mathTrivia_";

        /// <summary>
        /// Each constant ties a C# name to the exact string for a cognitive type, and const values
        /// are compiled into the code that uses them. Changing a string therefore changes what
        /// every user of that constant compares against.
        /// </summary>
        public const string CognitiveTypeMath = "math";
        public const string CognitiveTypeMathAdvanced = "math_advanced";
        public const string CognitiveTypeStroop1 = "stroop";
        public const string CognitiveTypeStroop2 = "stroop_2";
        public const string CognitiveTypeStroop3 = "stroop_3";
        public const string CognitiveTypeOddManOut = "oddManOut";
        public const string CognitiveTypeSimon = "game_simon";
        public const string CognitiveTypeGoalSurvey = "MES_005";
        public const string CognitiveTypeShapesBasic = "playground_shapes_";
        public const string CognitiveTypeShapesAnimals = "playground_animals_";
        public const string CognitiveTypeShapesOlympics = "playground_olympics_";
        public const string CognitiveTypeSites = "image_nameTheSite";
        public const string CognitiveTypeAnimals = "image_nameTheAnimal";
        public const string CognitiveTypeOlympics = "image_nameTheSport";
        public const string CognitiveTypeShapesOddManOut = "shapesOddManOut";
        public const string CognitiveTypeMatch = "game_match";
        public const string CognitiveTypeDots = "game_dots";
        public const string CognitiveTypeDigit = "game_digit";
        public const string CognitiveTypeFocusPoint = "game_focuspoint";

        /// <summary>
        /// Lists 22 of the constants above, in an order that differs from their declarations.
        /// CognitiveTypeGoalSurvey is the only constant left out, so any check against this array
        /// treats "MES_005" as absent.
        /// </summary>
        public static readonly string[] ValidGameTypes =
        {
            SingleScreenQualifier,
            FourQTQualifier,
            ThreeQTQualifier,
            CognitiveTriviaMathPrefix,
            CognitiveTypeMath,
            CognitiveTypeMathAdvanced,
            CognitiveTypeStroop1,
            CognitiveTypeStroop2,
            CognitiveTypeStroop3,
            CognitiveTypeShapesBasic,
            CognitiveTypeShapesAnimals,
            CognitiveTypeShapesOlympics,
            CognitiveTypeOddManOut,
            CognitiveTypeSites,
            CognitiveTypeAnimals,
            CognitiveTypeOlympics,
            CognitiveTypeSimon,
            CognitiveTypeShapesOddManOut,
            CognitiveTypeMatch,
            CognitiveTypeDots,
            CognitiveTypeDigit,
            CognitiveTypeFocusPoint
        };

        /// <summary>
        /// Seven colors, each parsed once with Color.FromHex when the class is first initialized.
        /// Any index into this array must stay within 0 to 6.
        /// </summary>
        public static readonly Color[] GameColorChoices =
        {
            Color.FromHex("#E6194B"),
            Color.FromHex("#4363D8"),
            Color.FromHex("#3CB44B"),
            Color.FromHex("#F58231"),
            Color.FromHex("#911EB4"),
            Color.FromHex("#9A6324"),
            Color.FromHex("#000000")
        };
    }
}
