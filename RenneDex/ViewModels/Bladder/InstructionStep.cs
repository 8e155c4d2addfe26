/*
 * Holds the data for one walkthrough step, which the walkthrough view model reads: optional
 * sub-header, main text and sub-text, graphic kind, answer style and position on the progress
 * scale.
 */
namespace RenneDex.ViewModels.Bladder
{
    public class InstructionStep
    {
        public enum GraphicTypeEnum
        {
            None,
            Image,
            Animation
        }

        public enum AnswerOptionsEnum
        {
            Continue,
            YesNo
        }
        
        public string SubHeaderText { get; private set; }

        public string MainText { get; private set; }

        public string SubText { get; private set; }

        public GraphicTypeEnum GraphicType { get; }
        
        /// <summary>
        /// YesNo steps let a true answer end the walkthrough early.
        /// </summary>
        public AnswerOptionsEnum AnswerOptions { get; set; }
        
        /// <summary>
        /// It is clamped to 0..12 by its consumer.
        /// </summary>
        public int ProgressStep { get; set; }

        /// <summary>
        /// By default a step shows an image, offers a plain Continue, and has null sub-header and
        /// sub-text.
        /// </summary>
        public InstructionStep(string mainText, int progressStep, string subHeaderText = null, string subText = null, GraphicTypeEnum graphicType = GraphicTypeEnum.Image, AnswerOptionsEnum answerOptions = AnswerOptionsEnum.Continue)
        {
            MainText = mainText;
            ProgressStep = progressStep;
            SubHeaderText = subHeaderText;
            SubText = subText;
            GraphicType = graphicType;
            AnswerOptions = answerOptions;
        }
    }
}
