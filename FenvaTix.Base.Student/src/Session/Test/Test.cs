using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ServiceTest = FenvaTix.Base.Student.Models.ServiceAccess.Test;

namespace FenvaTix.Base.Student.Session.Test
{
    /// <summary>
    /// Session state for one test run. It wraps the service model and holds the wrapped questions
    /// in presentation order, plus the current position and whether result mode is on.
    /// </summary>
    public class Test : INotifyPropertyChanged
    {
        private ServiceTest _Test;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="test">Test</param>
        /// <param name="startQuestion">Start question</param>
        public Test(ServiceTest test, int startQuestion = 0, bool isLesson = false)
        {
            _Test = test;
            // The position a basic task resumes at; a driving task starts at its first question
            // (below). It is not range-checked, and an index outside Questions makes
            // CurrentQuestion throw.
            CurrentQuestionIndex = startQuestion;
            IsBasicTask = _Test is BasicTask;
            IsLesson = isLesson;
            InitQuestions();
            // Basic tasks keep the server order because checkpoints and stepping back depend on
            // position. Only driving tasks are shuffled.
            if (!IsBasicTask)
            {
                ShuffleQuestions();
                // The order and the answers before a saved position are not kept, and a driving task
                // passes only with every question correct, so it always starts at the first one.
                CurrentQuestionIndex = 0;
            }
        }

        #region Event handler

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Event handler

        #region Properties

        /// <summary>
        /// Is the test a basic task
        /// </summary>
        public bool IsBasicTask { get; private set; }

        /// <summary>
        /// Is the test a lesson
        /// </summary>
        public bool IsLesson { get; private set; }

        /// <summary>
        /// The list of questions to present
        /// </summary>
        public List<Question> Questions { get; private set; }

        /// <summary>
        /// The current question index
        /// </summary>
        public int CurrentQuestionIndex { get; private set; }

        /// <summary>
        /// Are we in result mode
        /// </summary>
        public bool IsResultMode { get; private set; }

        #endregion Properties

        #region Events

        /// <summary>
        /// Test ended event handler
        /// </summary>
        public event EventHandler TestEnded;

        #endregion Events

        #region Getters

        /// <summary>
        /// The index of the last check point
        /// </summary>
        private int? LastCheckPoint
        {
            get
            {
                // The search starts one before the current question, so a checkpoint at the
                // current position does not count. The result is null when no earlier checkpoint
                // exists.
                for (int x = CurrentQuestionIndex - 1; x >= 0; x--)
                {
                    if (Questions[x].IsCheckPoint)
                    {
                        return x;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Have we reached a check point
        /// </summary>
        public bool HasReachedCheckPoint
        {
            get { return LastCheckPoint != null; }
        }

        /// <summary>
        /// Has the test passed
        /// </summary>
        public bool Passed
        {
            get
            {
                //Driving tasks
                if (!IsBasicTask)
                {
                    //All questions must be correct
                    return Questions.All(x => x.IsCorrect);
                }

                return BasicTaskCompleted;
            }
        }

        /// <summary>
        /// Has the basic task been completed
        /// </summary>
        private bool BasicTaskCompleted
        {
            get
            {
                // In a basic task the index only moves forward after a correct answer. Being on
                // the last question with it answered correctly therefore means the whole task was
                // done.
                return IsLastQuestion && CurrentQuestion.IsCorrect;
            }
        }

        /// <summary>
        /// The current question
        /// </summary>
        public Question CurrentQuestion
        {
            get
            {
                return Questions[CurrentQuestionIndex];
            }
        }

        /// <summary>
        /// The test id
        /// </summary>
        public string Id
        {
            get { return _Test.Id; }
        }

        /// <summary>
        /// The test name
        /// </summary>
        public string Name
        {
            get { return _Test.Name; }
        }

        /// <summary>
        /// Progress
        /// </summary>
        public double Progress
        {
            // For example, index 2 of 5 questions gives 3 / 5 = 0.6. With no questions the double
            // division yields infinity.
            get { return (double)(CurrentQuestionIndex + 1) / Questions.Count; }
        }

        /// <summary>
        /// Is the current question last one
        /// </summary>
        public bool IsLastQuestion
        {
            // Also true for an empty list.
            get { return CurrentQuestionIndex + 1 >= Questions.Count; }
        }

        #endregion Getters

        #region Private

        /// <summary>
        /// Initializes the questions interface
        /// </summary>
        private void InitQuestions()
        {
            Questions = new List<Question>();

            // Empty questions are dropped before wrapping, so indices, checkpoints and stored
            // progress count only the kept questions.
            foreach (var question in _Test.Questions.IgnoreEmptyQuestions())
            {
                Questions.Add(new Question(question));
            }
        }

        /// <summary>
        /// Shows the questions in a random order
        /// </summary>
        private void ShuffleQuestions()
        {
            var rnd = new Random();

            // OrderBy evaluates the random key once per element, so the sort sees a consistent key
            // for each question.
            Questions = Questions.OrderBy(x => rnd.Next()).ToList();
        }

        /// <summary>
        /// Shows the answers in a random order
        /// </summary>
        private void ShuffleAnswers()
        {
            foreach (var question in Questions)
            {
                question.ShuffleAnswers();
            }
        }

        #endregion Private

        #region Actions

        /// <summary>
        /// Displays the next question
        /// </summary>
        public void NextQuestion()
        {
            if (IsBasicTask)
            {
                // A wrong answer clears the answers of every question and reorders the answers, so
                // the retry from the checkpoint starts clean.
                if (!CurrentQuestion.IsCorrect)
                {
                    ClearAnswers();
                    ShuffleAnswers();
                }
                IsResultMode = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsResultMode)));
            }

            CurrentQuestionIndex = NextQuestionIndex;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentQuestion)));
        }

        /// <summary>
        /// The index of the next question
        /// </summary>
        private int NextQuestionIndex
        {
            get
            {
                int nextQuestionIndex = 0;

                if (IsBasicTask)
                {
                    //Is basic task
                    if (!Passed)
                    {
                        if (CurrentQuestion.IsCorrect)
                        {
                            nextQuestionIndex = CurrentQuestionIndex + 1;
                        }
                        else
                        {
                            var checkPoint = LastCheckPoint;
                            //If the user didn't answer correct
                            if (checkPoint != null)
                            {
                                nextQuestionIndex = checkPoint.Value + 1;
                            }
                            else
                            {
                                nextQuestionIndex = 0;
                            }
                        }
                    }
                }
                else
                {
                    //Is driving task
                    nextQuestionIndex = CurrentQuestionIndex + 1;
                }

                return nextQuestionIndex;
            }
        }

        /// <summary>
        /// Clears any selected answers
        /// </summary>
        private void ClearAnswers()
        {
            foreach (var question in Questions)
            {
                question.ClearAnswers();
            }
        }

        /// <summary>
        /// Starts evaluation
        /// </summary>
        public void StartEvaluation()
        {
            // Driving tasks rewind to 0 to walk through the answers in result mode. Basic tasks
            // keep their position.
            if (!IsBasicTask)
            {
                //Driving task, restart from beginning
                CurrentQuestionIndex = 0;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentQuestion)));
            }

            IsResultMode = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsResultMode)));
        }

        /// <summary>
        /// Raises the test ended event
        /// </summary>
        public void TestDidEnd()
        {
            TestEnded?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Saves the progress
        /// </summary>
        /// <returns>A task.</returns>
        public async Task SaveProgress()
        {
            // This stores the index to resume at, not the current one. Nothing changes before the
            // read below, so both reads give the same value.
            var index = NextQuestionIndex;

            var existingTestProgress = SessionData.Instance.TestProgresses.FirstOrDefault(x => x.TestId == _Test.Id);

            if (existingTestProgress == null)
            {
                SessionData.Instance.TestProgresses.Add(new TestProgress
                {
                    TestId = _Test.Id,
                    Progress = index
                });
            }
            else
            {
                existingTestProgress.Progress = NextQuestionIndex;
            }

            // The local cache is written before the server call, and server errors are swallowed,
            // so progress is kept offline. Exceptions from the cache write still propagate.
            await DataCache.Instance.Store(DataCacheKey.TestProgresses, SessionData.Instance.TestProgresses);

            try
            {
                var request = new SaveTestProgressRequest
                {
                    TestId = _Test.Id,
                    Progress = index
                };
                var requestManager = new RequestManager();
                await requestManager.SaveTestProgress(request);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Question results
        /// </summary>
        private List<QuestionResult> QuestionResults
        {
            get
            {
                return Questions.Select(x => x.QuestionResult).ToList();
            }
        }

        /// <summary>
        /// Save test result request
        /// </summary>
        private SaveTestResultRequest SaveTestResultRequest
        {
            get
            {
                // Each read builds a new request with a fresh timestamp in seconds. A basic task
                // reports every question correct, none wrong and no per-question results. A
                // driving task with 10 questions and 7 correct reports 7 and 3.
                var request = new SaveTestResultRequest
                {
                    TestId = _Test.Id,
                    CorrectAnswersCount = IsBasicTask ? Questions.Count : Questions.Count(x => x.IsCorrect),
                    WrongAnswersCount = IsBasicTask ? 0 : Questions.Count(x => !x.IsCorrect),
                    Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds(),
                    DeviceType = RequestHelper.Instance.GetDeviceType(),
                    TestResult = IsBasicTask ? null : new TestResult
                    {
                        QuestionResults = QuestionResults
                    }
                };
                return request;
            }
        }

        /// <summary>
        /// Saves the result
        /// </summary>
        /// <returns>A task.</returns>
        public async Task<bool> SaveResult()
        {
            LogManager.Log("SaveResult");
            // The request is read once so that the cached copy and the sent request share TestId
            // and Timestamp. That pair is how the pending entry is found afterwards.
            var request = SaveTestResultRequest;

            try
            {
                // The result is queued at the front before sending, so it is kept if the send
                // fails. A failed cache write is only logged.
                SessionData.Instance.PendingTestResults.Insert(0, request);
                await DataCache.Instance.Store(DataCacheKey.PendingTestResults, SessionData.Instance.PendingTestResults);
            }
            catch (Exception ex)
            {
                LogManager.Log("SavePendingResult to cache failed: " + ex.Message);
            }

            LogManager.Log("SaveResult Result saved to disk");

            Response response = null;
            try
            {
                var requestManager = new RequestManager();
                response = await requestManager.SaveTestResult(request);
            }
            catch (Exception ex)
            {
                LogManager.Log("SaveResult failed: " + ex.Message);
            }

            // Only status "100" counts as success. Anything else, including an exception from the
            // send, returns false and leaves the entry pending.
            if (response?.Status == "100")
            {
                // Startup data is reloaded before the pending entry is removed. If the reload
                // throws, the entry stays cached and the exception propagates.
                await RequestHelper.Instance.LoadStartupData();
                //Remove the result from the pending request
                var pendingResult =
                    SessionData.Instance.PendingTestResults?.FirstOrDefault(x =>
                        x.TestId == request.TestId && x.Timestamp == request.Timestamp);
                if (pendingResult != null)
                {
                    SessionData.Instance.PendingTestResults.Remove(pendingResult);
                    await DataCache.Instance.Store(DataCacheKey.PendingTestResults,
                        SessionData.Instance.PendingTestResults);
                }

                return true;
            }

            return false;
        }

        #endregion Actions
    }
}
