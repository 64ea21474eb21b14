using MoCapComponent;
using MoCapComponent.VisualGestureBuilder;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using System.IO;

namespace XEvaluation
{
    /// <summary>
    /// The central class which provides functions for evaluation of the execution of gestures/exercised.
    /// </summary>
    public class Detector
    {
        // Whether the trainer repetition that is starting has already been counted.
        private bool trainerRepetitionCounted = false;

        /// <summary>
        /// //A variable which holds the number of passed repetiions.
        /// </summary>
        private int PassedRepetitions;

        /// <summary>
        /// //A variable which holds the low threshold.
        /// </summary>
        private double lowLimit;
        /// <summary>
        /// //A variable which holds the high threshold.
        /// </summary>
        private double highLimit;
        /// <summary>
        /// //A variable which holds the accuracy of the current repetition.
        /// </summary>
        private double currentRepetitionAccuracy;
        /// <summary>
        /// A variable which holds the number of passed repetitions.
        /// </summary>
        private int allRepetitions;
        /// <summary>
        /// A variable which counts the calls of the method that collects the confidence for the continuous or possitive evaluations(see method _gestureFrameReader_FrameArrived)
        /// </summary>
        private int side1_cnt;
        /// <summary>
        /// A variable which counts the calls of the method that collects the confidence for the discrete or negative evaluations(see method _gestureFrameReader_FrameArrived)
        /// </summary>
        private int side2_cnt;

        /// <summary>
        /// A variable which holds holds the number of frames captured so far.
        /// </summary>
        private int repTime;

        /// <summary>
        /// A variable which holds the time in frames for completing a reospective exercise/gesture by the trainer.
        /// </summary>
        private int? trainerRepTime = null;

        /// <summary>
        /// A variable which holds whether flag and enablement for trainerRepTime variable.
        /// </summary>
        private bool trainerRepTimeSet = false;

        /// <summary>
        /// A variable which holds whether an excercised is started performed his/her repetition at 50% of repetition time of the trainer.
        /// </summary>
        private bool halfDuration = false;

        /// <summary>
        /// A variable which indicates whether this is a half repetition.
        /// </summary>
        private bool half_rep = false;

        /// <summary>
        /// A variable to count events started.
        /// </summary>
        private bool eventsStarted = false;

        /// <summary>
        /// A variable to hold the frame index of the  a half repetition for re-evaluation purposes if needed.
        /// </summary>
        private int half_rep_frame = 0;

        /// <summary>
        /// A variable to indicate of the exercise is 22.Extension  for special evaluations.
        /// </summary>
        private bool is22 = false;

        /// <summary>
        /// A variable which holds whether the first condition of the predefined gesture detection has been met.
        /// </summary>
        private bool firstCondition = false;

        /// <summary>
        /// A variable which holds whether the second condition of the predefined gesture detection has been met.
        /// </summary>
        private bool secondCondition = false;

        /// <summary>
        /// A variable which holds whether the thrid condition of the predefined gesture detection has been met.
        /// </summary>
        private bool thirdCondition = false;

        /// <summary>
        /// A variable which indicates whether to debug in unity console or not.
        /// </summary>
        private bool ToDebug = false;

        /// <summary>
        /// A variable which holds the (currently evaluated) exercise ID
        /// </summary>
        private string exerciseID;
        /// <summary>
        /// If the evaluation is "FitnessAssessment"
        /// </summary>
        private bool fitnessAssessment = false;


        /// <summary>
        /// A reference to the _gestureDatabase.
        /// </summary>
        private VisualGestureBuilderDatabase _gestureDatabase;
        /// <summary>
        /// A reference to the _gestureFrameSource.
        /// </summary>
        private VisualGestureBuilderFrameSource _gestureFrameSource;
        /// <summary>
        /// A reference to the _gestureFrameReader.
        /// </summary>
        private VisualGestureBuilderFrameReader _gestureFrameReader;
        /// <summary>
        /// A refece to the K4Unity kinect sensor.
        /// </summary>
        private MoCapComponent.KinectSensor _kinect;
        /// <summary>
        /// A variable which holds the frame rate of the capturing.
        /// </summary>
        private float _FPS = 0;

        /// <summary>
        /// A variablr which holds the frame rate of the capturing.
        /// </summary>
        public float FPS
        {
            get { return _FPS; }
            set { _FPS = value; }
        }

        /// <summary>
        /// A reference for the logging feature
        /// </summary>
        private TextWriter _logger;

        /// <summary>
        /// A variable which containes a list of the bodies in the current frame.
        /// </summary>
        private List<MoCapComponent.Body> bodyFramesBuffer = new List<MoCapComponent.Body> ();

        /// <summary>
        /// A check whether the user is being detected.
        /// </summary>
        public bool isTracking = false;

        /// <summary>
        /// A flag to check if an accuracy value has been returned.
        /// </summary>
        public bool returnAccuracy = false;

        /// <summary>
        /// A list with the accuracy values.
        /// </summary>
        private List<double> parts = new List<double>();

        /// <summary>
        /// A varaible for plus and minor
        /// </summary>
        private bool[] side = new bool[2];

        /// <summary>
        /// A variable to hold the time now.
        /// </summary>
        private DateTime now;
        /// <summary>
        /// A variable to hold the time when called.
        /// </summary>
        private DateTime then;

        /// <summary>
        /// Whether repetitions are expected or not.
        /// </summary>
        private bool _repetitionsAreExpected = true;

        /// <summary>
        /// A list with all the accuracy values.
        /// </summary>
        private List<double> accuracyValues = new List<double> ();

        /// <summary>
        /// The last exerice.
        /// </summary>
        private string _lastExercise = "";

        /// <summary>
        /// Gestures to check 
        /// </summary>
        private List<Gesture> _latestGestures = new List<Gesture> ();

        /// <summary>
        /// Gustres been loaded 
        /// </summary>
        private Dictionary<string, List<Gesture>> _loadedExercises = new Dictionary<string, List<Gesture>> ();

        /// <summary>
        /// The Constructor of the Detector.
        /// </summary>
        /// <param name="m_kinect">A variable which holds a reference to K4Unity kinect sensor.</param>
        public Detector(KinectSensor m_kinect)
        {
            _kinect = m_kinect;
        }

        /// <summary>
        /// Function which sets the internal tracking id for the user infront of kinect.
        /// </summary>
        /// <param name="id">The tracking id of the user.</param>
        private void SetTrackingId(ulong id)
        {
            // The gesture source follows a single body. Changing the id unpauses the reader. The
            // FrameArrived handler is subscribed only once, the first time an id is set, so it is
            // never added twice.
            if (this.ToDebug)
                UnityEngine.Debug.Log("Set id function.");
            if (this._gestureFrameSource.TrackingId != id)
            {
                if (this.ToDebug)
                    UnityEngine.Debug.Log("Set NEW id - &&&&&&&&&&&&&&&&&&&&.");

                _gestureFrameReader.IsPaused = false;
                _gestureFrameSource.TrackingId = id;
                if (!eventsStarted)
                {
                    this._gestureFrameReader.FrameArrived += this._gestureFrameReader_FrameArrived;
                    eventsStarted = true;
                }
            }
        }

        /// <summary>
        /// A function which is used to calculate the cumulative accuracy of the current exercise.
        /// </summary>
        /// <returns>float: The cumulative accuracy value.</returns>
        public float calculateExerciseCumulativeAccuracy()
        {
            // This is the mean of all accepted repetition accuracies for the current exercise, or
            // 0 if none were accepted. For example, 0.8 and 0.9 give 0.85.
            if (accuracyValues.Count > 0)
            {
                float cummulativeAccuracy = 0;

                foreach (double accuracy in accuracyValues)
                {
                    cummulativeAccuracy += (float)accuracy;
                }

                return cummulativeAccuracy / accuracyValues.Count;
            }

            return 0;
        }

        /// <summary>
        /// A function to return the max value of a list of doubles.
        /// </summary>
        /// <param name="list">List of doubles</param>
        /// <returns>The maximum value in the input list.</returns>
        public double Max(List<double> list)
        {
            if (list.Count == 0)
            {
                throw new InvalidOperationException("Empty list");
            }
            // Unlike Enumerable.Max, this throws a plain InvalidOperationException for an empty
            // list and scans the values by hand.
            double max = double.MinValue;
            foreach (double d in list)
            {
                if (d > max)
                {
                    max = d;
                }
            }
            return max;
        }

        /// <summary>
        /// The ids of the last two passed repetitions, used to detect whether the user keeps the rhythm.
        /// </summary>
        private int[] LastRepetitionIDs = new int[] { -1, -1 };

        /// <summary>
        /// A function which is used to return the accuracy & other important feedback of the current repetition .
        /// </summary>
        /// <param name="frameIndex">The index of the current captured kinect frame.</param>
        /// <param name="bodies">The array of body data of the captured kinect frame.</param>
        /// <returns>ExerciseRepetitionAccuracy: ExerciseRepetitionAccuracy and other additional for accuracy& Feedback  of the current repetition.</returns>
        public ExerciseRepetitionAccuracy getExerciseRepetitionAccuracy(int frameIndex, MoCapComponent.Body[] bodies)
        {
            try
            {
                if (_kinect != null && bodies != null)
                {
                    //Count the repetitions of the trainer and keep the trainer's repetition time.
                    if (frameIndex <= 5)
                    {
                        if (!trainerRepetitionCounted)
                        {
                            PassedRepetitions++;
                            trainerRepetitionCounted = true;
                        }
                    }
                    else
                    {
                        trainerRepetitionCounted = false;
                        if (trainerRepTime == null)
                        {
                            // The first index past the start window sets a provisional trainer
                            // repetition length. During the second trainer repetition it grows to
                            // the largest index seen plus one. So if that repetition ends at frame
                            // 59, trainerRepTime is 60.
                            trainerRepTime = frameIndex + 1;
                        }
                        else if (PassedRepetitions == 2)
                        {
                            if (frameIndex + 1 > trainerRepTime)
                            {
                                trainerRepTime = frameIndex + 1;
                            }
                        }
                    }

                    //Find the tracked body which is closest to the sensor.
                    float closestDistance = 10000000f;
                    ulong closestId = 0;
                    int trackedBodies = 0;
                    foreach (MoCapComponent.Body body in bodies)
                    {
                        if (body.IsTracked)
                        {
                            trackedBodies++;
                            float distance = UnityEngine.Vector3.Magnitude(new UnityEngine.Vector3(
                                body.Joints[JointType.SpineBase].Position.X,
                                body.Joints[JointType.SpineBase].Position.Y,
                                body.Joints[JointType.SpineBase].Position.Z));
                            if (distance < closestDistance)
                            {
                                closestId = body.TrackingId;
                                closestDistance = distance;
                            }
                        }
                    }

                    if (closestId > 0)
                    {
                        foreach (MoCapComponent.Body body in bodies)
                        {
                            if (body.TrackingId == closestId)
                            {
                                if (ToDebug)
                                    UnityEngine.Debug.Log("ID = " + closestId);
                                isTracking = true;
                                SetTrackingId(closestId);
                                bodyFramesBuffer.Add(body);
                                break;
                            }
                        }
                    }
                    else
                    {
                        isTracking = false;
                    }

                    if (ToDebug)
                        UnityEngine.Debug.Log("Number of tracked bodies is = " + trackedBodies);

                    // The buffer is capped at about 100 bodies so that it cannot grow without
                    // bound between repetitions.
                    if (bodyFramesBuffer.Count > 100)
                    {
                        bodyFramesBuffer.Clear();
                    }

                    ExerciseRepetitionAccuracy repetitionAccuracy = new ExerciseRepetitionAccuracy();
                    if (_repetitionsAreExpected)
                    {
                        if (returnAccuracy)
                        {
                            returnAccuracy = false;
                            // Exercises marked halfDuration have their trainer time halved once,
                            // after the trainer's second repetition has been seen. The halved
                            // value then applies to every later check in this exercise.
                            if (halfDuration && !fitnessAssessment && !trainerRepTimeSet && PassedRepetitions > 2)
                            {
                                trainerRepTime = trainerRepTime / 2;
                                trainerRepTimeSet = true;
                            }

                            //Accept the repetition only if it lasted long enough compared to the trainer.
                            if (repTime >= 0.65 * trainerRepTime)
                            {
                                repetitionAccuracy.Accuracy = currentRepetitionAccuracy;
                                accuracyValues.Add(repetitionAccuracy.Accuracy);
                                if (repetitionAccuracy.Accuracy > 0.9)
                                    repetitionAccuracy.TextualFeedback = "Great Job";
                                else if (repetitionAccuracy.Accuracy > 0.8)
                                    repetitionAccuracy.TextualFeedback = "Nice Job";
                                else
                                    repetitionAccuracy.TextualFeedback = "Good Job";

                                bodyFramesBuffer.Clear();
                                allRepetitions++;

                                // InRythm is true when the user's repetitions fall on consecutive
                                // trainer repetitions. For example, a previous id of 3 and a
                                // current id of 4 give a difference of 1. Skipping a trainer
                                // repetition breaks the rhythm.
                                if (PassedRepetitions > 1)
                                {
                                    LastRepetitionIDs[0] = LastRepetitionIDs[1];
                                }
                                LastRepetitionIDs[1] = PassedRepetitions;
                                if (LastRepetitionIDs[1] - LastRepetitionIDs[0] == 1)
                                {
                                    repetitionAccuracy.InRythm = true;
                                }
                                return repetitionAccuracy;
                            }

                            bodyFramesBuffer.Clear();
                            return null;
                        }
                        return null;
                    }

                    // When no repetitions are expected, every call reports the latest per-frame
                    // value. An empty parts list throws here, and the exception is caught below,
                    // so the call returns null.
                    repetitionAccuracy.Accuracy = parts[parts.Count - 1];
                    if (repetitionAccuracy.Accuracy > 0.9)
                        repetitionAccuracy.TextualFeedback = "Great Job";
                    else if (repetitionAccuracy.Accuracy > 0.8)
                        repetitionAccuracy.TextualFeedback = "Nice Job";
                    else
                        repetitionAccuracy.TextualFeedback = "Good Job";
                    accuracyValues.Add(repetitionAccuracy.Accuracy);
                    return repetitionAccuracy;
                }
                return null;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log("Repetition Exception: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Closes the per-frame accuracy log of the current exercise.
        /// </summary>
        public void CloseLog()
        {
            if (_logger != null)
            {
                _logger.Close();
            }
        }

        /// <summary>
        /// A function which makes the virtual kinect sensor load an exercise for tracking.
        /// </summary>
        /// <param name="exercise">A string with the exercise name.</param>
        /// <param name="repetitionsAreExpected">Whether repetitions are expected.</param>
        /// <param name="_lowLimit">The low threshold.</param>
        /// <param name="_highLimit">The high threshold.</param>
        /// <param name="mustDispose">whether an exercise must be disposed or not.</param>
        public bool LoadExercise(string exercise, bool repetitionsAreExpected, double _lowLimit, double _highLimit, bool mustDispose)
        {
            if (_logger != null)
            {
                _logger.Close();
            }            

            // The log name takes the second piece of the path split on '\\' and '.'. A path
            // without at least two such pieces throws here, before any state is reset.
            _logger = new System.IO.StreamWriter("log_" + System.DateTime.Now.ToString("HH_mm_dd_MM_yyyy")+"_"+ exercise.Split(new char[] { '\\', '.' }, StringSplitOptions.RemoveEmptyEntries)[1] + ".txt");

            _repetitionsAreExpected = repetitionsAreExpected;

            if (!_loadedExercises.ContainsKey(exercise))
            {
                _lastExercise = exercise;
                try
                {
                    // These exercise ids and any FitnessAssessment path use the assessment
                    // detector and fixed limits of 0.13 and 0.3. In that case the method returns
                    // false, and the caller-supplied thresholds are overwritten.
                    if (exercise.Contains("FitnessAssessment")||
                        exercise.Contains("\\1.") || 
                        exercise.Contains("\\2.") || 
                        exercise.Contains("\\3.") ||
                        exercise.Contains("\\4.") ||
                        exercise.Contains("\\20.") ||
                        exercise.Contains("\\29."))
                    {
                        fitnessAssessment = true;
                    }
                    else
                        fitnessAssessment = false;

                    //reset the repetition counter.
                    this.PassedRepetitions = 1;
                    //reset the trainerRepTime.
                    this.trainerRepTime = null;
                    this.trainerRepTimeSet = false;

                    //Assign the thresholds.

                        this.lowLimit = _lowLimit;
                    this.highLimit = _highLimit;

                    exerciseID = exercise;

                    if (exercise.Contains("\\98.")
                        || exercise.Contains("\\88.")
                        || exercise.Contains("\\16.")
                        || exercise.Contains("\\17.")
                        || fitnessAssessment)
                    {
                        lowLimit = 0.13;
                        highLimit = 0.3;
                    }
                    if (exercise.Contains("\\22."))
                    {
                        is22 = true;
                    }
                    else
                        is22 = false;

                    //Reset the helpers.
                    this.firstCondition = false;
                    this.secondCondition = false;
                    this.thirdCondition = false;
                    this.returnAccuracy = false;

                    this.halfDuration = false;

                    //Clear the helper', parts of discrete for detector.
                    this.parts.Clear();

                    this._gestureDatabase = VisualGestureBuilderDatabase.Create(exercise);
                    if (this._gestureFrameSource == null)
                    {
                        this._gestureFrameSource = VisualGestureBuilderFrameSource.Create(this._kinect, 0);
                    }

                    _latestGestures.Clear();
                    if (this._gestureDatabase != null)
                    {
                        foreach (Gesture gesture in this._gestureDatabase.AvailableGestures)
                        {
                            this._gestureFrameSource.AddGesture(gesture);
                            _latestGestures.Add(gesture);
                        }
                        if (ToDebug)
                            UnityEngine.Debug.Log("No of Gestures is: " + this._gestureDatabase.AvailableGestures.Count);

                        // Two gestures, or one of the listed exercises, means a trainer repetition
                        // contains two user movements, so the trainer time is later halved.
                        if (_latestGestures.Count == 2
                         || exercise.Contains("\\5.") 
                         || exercise.Contains("\\6.") 
                         || exercise.Contains("\\7.") 
                         || exercise.Contains("\\34.") 
                         || exercise.Contains("\\59.")  
                         || exercise.Contains("\\68.") 
                         || exercise.Contains("\\88.") 
                         || exercise.Contains("\\95.")
                         || exercise.Contains("\\98."))
                        {
                            halfDuration = true;
                        }
                    }
                    else
                    {
                        if (ToDebug)
                            UnityEngine.Debug.Log("No database, no file.");
                        UnityEngine.Debug.LogError("The evaluation database file could not be found");
                        // returning whether it has failed to load exercise.
                        return !fitnessAssessment;
                    }
                    // The gesture list is cached by path so that a later load reuses the gestures
                    // without creating the database again.
                    _loadedExercises.Add(exercise, new List<Gesture>(_latestGestures));

                    if (this._gestureFrameReader == null)
                    {
                        this._gestureFrameReader = this._gestureFrameSource.OpenReader();
                    }

                    accuracyValues.Clear();
                    allRepetitions = 0;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.Log(e.Message);
                }
            }
            else
            {
                _lastExercise = exercise;
                try
                {
                    if (exercise.Contains("FitnessAssessment") ||
                        exercise.Contains("\\1.") ||
                        exercise.Contains("\\2.") ||
                        exercise.Contains("\\3.") ||
                        exercise.Contains("\\4.") ||
                        exercise.Contains("\\20.") ||
                        exercise.Contains("\\29."))
                    {
                        fitnessAssessment = true;
                    }
                    else
                        fitnessAssessment = false;

                    //reset the repetition counter.
                    this.PassedRepetitions = 1;
                    //reset the trainerRepTime.
                    this.trainerRepTime = null;
                    this.trainerRepTimeSet = false;

                    //Assign the thresholds.

                    this.lowLimit = _lowLimit;
                    this.highLimit = _highLimit;

                    exerciseID = exercise;

                    if (exercise.Contains("\\98.")
                        || exercise.Contains("\\88.")
                        || exercise.Contains("\\16.")
                        || exercise.Contains("\\17.")
                        || fitnessAssessment)
                    {
                        lowLimit = 0.13;
                        highLimit = 0.3;
                    }
                    if (exercise.Contains("\\22."))
                    {
                        is22 = true;
                    }
                    else
                        is22 = false;

                    //Reset the helpers.
                    this.firstCondition = false;
                    this.secondCondition = false;
                    this.thirdCondition = false;
                    this.returnAccuracy = false;

                    this.halfDuration = false;

                    //Clear the helper', parts of discrete for detector.
                    this.parts.Clear();

                    _latestGestures.Clear();
                    // For a cached exercise the gestures are added to the source again.
                    // _gestureDatabase keeps whichever database was created last.
                    if (this._loadedExercises[exercise] != null)
                    {
                        foreach (Gesture gesture in this._loadedExercises[exercise])
                        {
                            this._gestureFrameSource.AddGesture(gesture);
                            _latestGestures.Add(gesture);
                        }
                        if (ToDebug)
                            UnityEngine.Debug.Log("No of Gestures is: " + this._gestureDatabase.AvailableGestures.Count);

                        if (_latestGestures.Count == 2
                         || exercise.Contains("\\5.")
                         || exercise.Contains("\\6.")
                         || exercise.Contains("\\7.")
                         || exercise.Contains("\\34.")
                         || exercise.Contains("\\59.")
                         || exercise.Contains("\\68.")
                         || exercise.Contains("\\88.")
                         || exercise.Contains("\\95.")
                         || exercise.Contains("\\98."))
                        {
                            halfDuration = true;
                        }
                    }
                    else
                    {
                        if (ToDebug)
                            UnityEngine.Debug.Log("No database, no file.");
                        UnityEngine.Debug.LogError("The evaluation database file could not be found");
                    }

                    accuracyValues.Clear();

                    allRepetitions = 0;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            // returning whether it has failed to load exercise.
            return !fitnessAssessment;
        }

        public void ClearExercise()
        {
            try
            {
                // This loads the default database but leaves the gestures already added to the
                // source in place.
                this._gestureDatabase = VisualGestureBuilderDatabase.Create("StreamingAssets\\default.gbd");
                if (this._gestureFrameSource == null)
                {
                    this._gestureFrameSource = VisualGestureBuilderFrameSource.Create(this._kinect, 0);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        int counterDebug = 0;

        /// <summary>
        /// The event handler that is subscribed to the FrameArrived event of VisualGestureBuilderFrameReader.
        /// This function basicaly check the frames and analyses the data.
        /// </summary>
        /// <param name="sender">The object which has been infront of Kinect.</param>
        /// <param name="e">Additinal property of VisulGestureBuilder.</param>
        private void _gestureFrameReader_FrameArrived(object sender, VisualGestureBuilderFrameArrivedEventArgs e)
        {
            //guard out the slow operations by measuring how much time passed.
            then = now;
            now = System.DateTime.Now;
            counterDebug++;
            // Any integer % 1 is 0, so this check always passes and every frame is processed.
            if (counterDebug % 1 == 0)
            {
                if (ToDebug)
                    UnityEngine.Debug.Log("exerciseID = " + exerciseID);

                // Assessment exercises use their own side-counting detector, and this path is
                // skipped for them.
                if (fitnessAssessment)
                {
                    AssessmentFrameArrived(e);
                    return;
                }

                VisualGestureBuilderFrameReference frameReference = e.FrameReference;
                if (ToDebug)
                    UnityEngine.Debug.Log("frameReference == null" + (frameReference == null));

                using (VisualGestureBuilderFrame frame = frameReference.AcquireFrame())
                {
                    //The current calculated progress accuracy.
                    double accuracy = 0.0;
                    //A check whether the acquired frame is valid.
                    if (frame != null)
                    {
                        //Calculate the FPS.

                        float f = 1f / (float)(now - then).TotalSeconds;
                        this._FPS = (float.IsInfinity(f) ? -1f : f);
                        if (ToDebug)
                            UnityEngine.Debug.Log("No of Gestures is: " + this._gestureDatabase.AvailableGestures.Count);

                        //Assign the results from the frames.

                        if (ToDebug)
                            UnityEngine.Debug.Log("after assigning results");

                        //dictionary continuous gesture results.
                        Dictionary<Gesture, ContinuousGestureResult> continuousGestureResults = frame.ContinuousGestureResults;
                        //dictionary discrete gesture results.
                        Dictionary<Gesture, DiscreteGestureResult> discreteGestureResults = frame.DiscreteGestureResults;

                        //Initialize with null variables.
                        ContinuousGestureResult cresult = null;
                        DiscreteGestureResult dresult = null;

                        //A foreach loop which checks all the gestures that have been captured, that the captured frame contains. 
                        //Detects in iterative matter the gestures that are contained in the frame.
                        foreach (Gesture gesture in frame.VisualGestureBuilderFrameSource.Gestures)
                        {
                            if (_latestGestures.Contains(gesture))
                            {
                                if (gesture.GestureType == GestureType.Continuous)
                                {
                                    if (ToDebug)
                                        UnityEngine.Debug.Log("continuous");

                                    if (ToDebug)
                                        UnityEngine.Debug.Log(gesture.Name + " " + gesture.GestureType);

                                    // The first matching gesture fills cresult and any later one
                                    // fills cresult2. Only the first two gestures take part in the
                                    // comparison.
                                    ContinuousGestureResult cresult2 = null;
                                    if (cresult != null)
                                    {
                                        continuousGestureResults.TryGetValue(gesture, out cresult2);
                                    }
                                    else
                                    {
                                        continuousGestureResults.TryGetValue(gesture, out cresult);
                                    }

                                    // With two continuous gestures, the value used is normally the
                                    // first gesture's progress. If the second is more than 0.5
                                    // higher, the second gesture's progress is taken instead. For
                                    // exercise 22 the squared difference is used, so (0.9 - 0.3)^2
                                    // = 0.36.
                                    if (cresult != null && cresult2 != null)
                                    {
                                        if (is22)
                                        {
                                            accuracy = Math.Pow(cresult.Progress - cresult2.Progress, 2);
                                        }
                                        else if (cresult2.Progress - cresult.Progress > 0.5)//In this case take the lowest value of the two. Because This usually means that you don't have a full second part a repetition.
                                        {
                                            accuracy = cresult2.Progress;
                                        }
                                        else
                                        {
                                            accuracy = cresult.Progress;
                                        }
                                    }
                                    else
                                    {
                                        // For exercise 22 a single result gives no difference to
                                        // square, so accuracy stays 0.
                                        if (!is22)//For some reason 22.Elbow Extentions don't work the same as all the other exercises. Instead of taking the lowest values it takes the distance between 2 points.
                                        {
                                            if (cresult != null)
                                                accuracy = cresult.Progress;
                                        }
                                    }
                                    if (ToDebug)
                                        UnityEngine.Debug.Log(accuracy);
                                }
                                else if (gesture.GestureType == GestureType.Discrete)
                                {
                                    if (ToDebug)
                                        UnityEngine.Debug.Log("discrete");
                                    DiscreteGestureResult dresult2 = null;

                                    if (dresult != null)
                                    {
                                        discreteGestureResults.TryGetValue(gesture, out dresult2);
                                    }
                                    else
                                    {
                                        discreteGestureResults.TryGetValue(gesture, out dresult);
                                    }

                                    // Same selection as for continuous gestures, applied to
                                    // discrete confidence values.
                                    if (dresult != null && dresult2 != null)
                                    {
                                        if (is22)
                                        {
                                            accuracy = Math.Pow(dresult.Confidence - dresult2.Confidence, 2);
                                        }
                                        else if (dresult2.Confidence - dresult.Confidence > 0.5)//In this case take the lowest value of the two. Because This usually means that you don't have a full second part a repetition.
                                        {
                                            accuracy = dresult2.Confidence;
                                        }
                                        else
                                        {
                                            accuracy = dresult.Confidence;
                                        }
                                    }
                                    else
                                    {
                                        if (!is22)
                                        {
                                            if (dresult != null)
                                                accuracy = dresult.Confidence;
                                        }
                                    }
                                }
                            }
                        }

                        // Each frame adds exactly one value to parts, including 0 when no gesture
                        // matched. This keeps repTime equal to the number of frames since the last
                        // completed repetition.
                        _logger.WriteLine(accuracy);
                        if (ToDebug)
                            UnityEngine.Debug.Log(accuracy);
                        parts.Add(accuracy);
                        repTime = parts.Count;
                        if(ToDebug)
                            UnityEngine.Debug.Log(accuracy + " and count == " + parts.Count);
                        // A threshold crossing needs a previous sample, so the state machine waits
                        // for at least two frames.
                        if (parts.Count > 1)
                        {
                            accuracy = parts[parts.Count - 1];
                            double lastAccuracy = parts[parts.Count - 1];
                            double previousAccuracy = parts[parts.Count - 2];



                            //Detect whether the first condition has been met.
                            if (lastAccuracy > lowLimit && previousAccuracy < lowLimit && firstCondition == false)
                            {
                                firstCondition = true;
                            }

                            //Detect whether the second condition has been met on the bases of the first condition and the performance of the user.(it is less empyrical)
                            if (lastAccuracy > highLimit && previousAccuracy < highLimit && firstCondition == true)
                            {
                                firstCondition = false;
                                secondCondition = true;
                    //Detect whether the third condition has been met on the bases of the first and second conditions, as well as the performance of the user.
                            }

                    // Third step of the repetition cycle: the signal falls back below highLimit
                    // after the second step. Only the second condition arms it, so a dip below
                    // highLimit before the signal ever passed it is ignored.
                    if (lastAccuracy < highLimit && previousAccuracy > highLimit && secondCondition == true)
                    {
                        thirdCondition = true;
                        secondCondition = false;
                    }
                    // Final step: the signal falls back below lowLimit after the third step. Only
                    // then is a repetition counted, so a full cycle needs low-up, high-up,
                    // high-down and low-down crossings in that order. For example, with lowLimit
                    // 0.13 and highLimit 0.3, the values 0.1, 0.2, 0.4, 0.2, 0.1 complete one
                    // repetition.
                    if (lastAccuracy < lowLimit && previousAccuracy > lowLimit && thirdCondition == true)                            {
                                firstCondition = false;
                                secondCondition = false;
                                thirdCondition = false;
                                //all conditions are met - saving the values for accuracy and time of repetition.
                                returnAccuracy = true;

                                //sort the parts List to get the high accuracy value in the last element of the list
                                parts.Sort();

                                //Get the accuracy value
                                currentRepetitionAccuracy = parts[parts.Count - 1] > 1 ? 1 : parts[parts.Count - 1];

                                //clear parts, so we can record the next repetiion
                                parts.Clear();
                            }
                        }
                    }
                    else
                    {
                        if (ToDebug)
                            UnityEngine.Debug.Log("The frame is null!");
                    }
                }
            }
        }

        private void AssessmentFrameArrived(VisualGestureBuilderFrameArrivedEventArgs e)
        {
            if (counterDebug % 1 == 0)
            {
                try
                {
                    VisualGestureBuilderFrameReference frameReference = e.FrameReference;
                    if (ToDebug)
                        UnityEngine.Debug.Log("frameReference == null" + (frameReference == null));

                    using (VisualGestureBuilderFrame frame = frameReference.AcquireFrame())
                    {
                        //The current calculated progress accuracy.
                        double accuracy = 0.0;
                        //A check whether the acquired frame is valid.
                        if (frame != null)
                        {
                            // A half repetition whose second side has not arrived within 65% of
                            // the trainer's repetition time is dropped. This stops an old half
                            // from pairing with an unrelated later movement. For example, with
                            // trainerRepTime 40 the half is cleared once more than 26 frames have
                            // passed since half_rep_frame.
                            if (half_rep) //after X% of repetition the user shoudl have started beck the 0% position, so we have to clear parts, side and half_rep. 
                            {
                                if (parts.Count - half_rep_frame > 0.65 * trainerRepTime)//hard code to clear memory of all movement IMPORTANT CHECK results
                                {
                                    parts.Clear();
                                    half_rep = false;
                                    side[0] = false;
                                    side[1] = false;
                                }
                            }
                            if (ToDebug)
                            {
                                UnityEngine.Debug.Log("frame.ContinuousGestureResults == null" + (frame.ContinuousGestureResults == null));
                                UnityEngine.Debug.Log("frame.DiscreteGestureResults == null" + (frame.DiscreteGestureResults == null));
                            }

                            //dictionary continuous gesture results.
                            Dictionary<Gesture, ContinuousGestureResult> continuousGestureResults = frame.ContinuousGestureResults;
                            //dictionary discrete gesture results.
                            Dictionary<Gesture, DiscreteGestureResult> discreteGestureResults = frame.DiscreteGestureResults;

                            //Initialize with null variables.
                            ContinuousGestureResult cresult = null;
                            DiscreteGestureResult dresult = null;

                            //A foreach loop which checks all the gestures that have been captured, that the captured frame contains. 
                            //Detects in iterative matter the gestures that are contained in the frame.
                            foreach (Gesture gesture in frame.VisualGestureBuilderFrameSource.Gestures)
                            {
                                if (_latestGestures.Contains(gesture))
                                {
                                    if (gesture.GestureType == GestureType.Discrete)
                                    {
                                        if (ToDebug)
                                            UnityEngine.Debug.Log("frame.VisualGestureBuilderFrameSource == null" + (frame.VisualGestureBuilderFrameSource == null));

                                        DiscreteGestureResult dresult2 = null;
                                        if (dresult != null)
                                        {
                                            discreteGestureResults.TryGetValue(gesture, out dresult2);
                                            // When the second gesture's confidence is more than
                                            // 0.5 above the first one's, the frame counts towards
                                            // side 2 and the second result becomes the value used.
                                            // Otherwise a positive first confidence counts towards
                                            // side 1, also when the second gesture has no result.
                                            if (dresult2 != null && dresult2.Confidence - dresult.Confidence > 0.5)
                                            {
                                                dresult = dresult2;
                                                side2_cnt++;
                                            }
                                            else
                                            {
                                                if (dresult.Confidence > 0)
                                                    side1_cnt++;
                                            }
                                            if (ToDebug)
                                                UnityEngine.Debug.Log("side1_cnt = " + side1_cnt + "   side2_cnt = " + side2_cnt);

                                        }
                                        else
                                        {
                                            discreteGestureResults.TryGetValue(gesture, out dresult);
                                        }

                                        // The first matching gesture has no result in this frame,
                                        // so no gesture is scored and accuracy stays 0 for this
                                        // frame.
                                        if (dresult == null)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            accuracy = dresult.Confidence;
                                            if (ToDebug)
                                                UnityEngine.Debug.Log(accuracy);
                                        }

                                    }
                                    else if (gesture.GestureType == GestureType.Continuous)
                                    {
                                        if (ToDebug)
                                            UnityEngine.Debug.Log("frame.VisualGestureBuilderFrameSource == null" + (frame.VisualGestureBuilderFrameSource == null));

                                        ContinuousGestureResult cresult2 = null;
                                        if (cresult != null)
                                        {
                                            continuousGestureResults.TryGetValue(gesture, out cresult2);
                                            // Same side counting as for discrete gestures, using
                                            // Progress instead of Confidence.
                                            if (cresult2 != null && cresult2.Progress - cresult.Progress > 0.5)
                                            {
                                                cresult = cresult2;
                                                side2_cnt++;
                                            }
                                            else
                                            {
                                                if (cresult.Progress > 0)
                                                    side1_cnt++;
                                            }
                                            if (ToDebug)
                                                UnityEngine.Debug.Log("side1_cnt = " + side1_cnt + "   side2_cnt = " + side2_cnt);

                                        }
                                        else
                                        {
                                            continuousGestureResults.TryGetValue(gesture, out cresult);
                                        }

                                        if (cresult == null)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            accuracy = cresult.Progress;
                                            if (ToDebug)
                                                UnityEngine.Debug.Log(accuracy);
                                        }
                                    }
                                }
                            }

                            _logger.WriteLine(accuracy);
                            parts.Add(accuracy);
                            repTime = parts.Count;
                            if (ToDebug)
                                UnityEngine.Debug.Log(accuracy + " and count == " + parts.Count);

                            if (parts.Count > 1)
                            {
                                accuracy = parts[parts.Count - 1];
                                double lastAccuracy = parts[parts.Count - 1];
                                double previousAccuracy = parts[parts.Count - 2];

                                //Detect whether the first condition has been met.
                                if (lastAccuracy > lowLimit && previousAccuracy < lowLimit && firstCondition == false)
                                {
                                    firstCondition = true;
                                }

                                //Detect whether the second condition has been met on the bases of the first condition and the performance of the user.(it is less empyrical)
                                if (lastAccuracy > highLimit && previousAccuracy < highLimit && firstCondition == true)
                                {
                                    firstCondition = false;
                                    secondCondition = true;
                                }

                                //Detect whether the third condition has been met on the bases of the first and second conditions, as well as the performance of the user.
                                if (lastAccuracy < highLimit && previousAccuracy > highLimit && secondCondition == true)
                                {
                                    thirdCondition = true;
                                    secondCondition = false;
                                }
                                // In assessment mode a finished cycle only counts as one side of
                                // the movement. side[0] or side[1] is chosen by which counter grew
                                // more during the cycle. One side alone marks a half repetition,
                                // and both sides together complete a repetition.
                                if (lastAccuracy < lowLimit && previousAccuracy > lowLimit && thirdCondition == true)
                                {
                                    firstCondition = false;
                                    secondCondition = false;
                                    thirdCondition = false;

                                    //all conditions are met
                                    //saving the values for accuracy and time of repetition.


                                    if (side1_cnt > side2_cnt)
                                    {
                                        side[0] = true;
                                    }
                                    else
                                    {
                                        side[1] = true;
                                    }
                                    side1_cnt = 0;
                                    side2_cnt = 0;
                                    // Exactly one side seen so far: remember where the half ended,
                                    // so that the half can be dropped if the other side does not
                                    // follow soon enough.
                                    if (side[0] != side[1])
                                    {
                                        half_rep = true;
                                        half_rep_frame = parts.Count;
                                    }
                                    else if (side[0] && side[1])
                                    {
                                        returnAccuracy = true;
                                        //sort the parts List to get the high accuracy value in the last element of the list
                                        parts.Sort();
                                        //Get the accuracy value
                                        currentRepetitionAccuracy = parts[parts.Count - 1] > 1 ? 1 : parts[parts.Count - 1];
                                        //clear parts, so we can record the next repetiion
                                        parts.Clear();
                                        half_rep = false;
                                        side[0] = false;
                                        side[1] = false;
                                    }
                                }
                                if (ToDebug)
                                    UnityEngine.Debug.Log("End of loop.");
                            }
                        }
                        else
                        {
                            if (ToDebug)
                                UnityEngine.Debug.Log("Frame is null.");
                        }
                    }
                }
                catch (Exception ier)
                {
                    UnityEngine.Debug.Log(counterDebug + " " + ier.Message);
                }
            }
        }
    }
}
