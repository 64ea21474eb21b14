namespace XEvaluation
{
    /// <summary>
    /// A class, which is used to store accuracy about a performed exercise(gesture).
    /// </summary>
    public class ExerciseRepetitionAccuracy
    {
        /// <summary>
        /// A variable which hold rhythm of the exercise (gesture).
        /// </summary>
        public bool InRythm = false;
        /// <summary>
        /// A variable which holds the accuracy (range 0-1).
        /// </summary>
        public double Accuracy;
        /// <summary>
        /// A variable which holds the Feedback.
        /// </summary>
        public string TextualFeedback = "";
    }
}
