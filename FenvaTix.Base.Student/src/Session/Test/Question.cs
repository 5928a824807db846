/*
 * Wraps a service question for one test run. It copies the question's fields, builds answers from
 * the non-blank answer texts and shuffles them for display. Answer state is tracked per answer,
 * and QuestionResult converts it back into original answer order for reporting.
 */
using FenvaTix.Base.Student.Models.ServiceAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenvaTix.Base.Student.Session.Test
{
    public class Question
    {
        public string Id { get; private set; }
        public string Title { get; private set; }
        public string ThumbnailUrl { get; private set; }
        public string VideoUrl { get; private set; }
        public bool HasVideo => !string.IsNullOrEmpty(VideoUrl);
        public bool IsCheckPoint { get; private set; }

        public List<Answer> Answers { get; private set; }
        public bool IsAnswered => Answers.Any(x => x.Checked);
        public bool IsCorrect => Answers.All(x => x.IsCorrect);
        public bool IsWrong => !IsCorrect;

        /// <summary>
        /// Sorting by Index undoes the shuffle, so both lists follow the service's order, with 1
        /// for a set flag and 0 otherwise; e.g. answers at indexes 0 and 2, with only index 2
        /// checked, give Answers [0, 1].
        /// </summary>
        public QuestionResult QuestionResult =>
            new QuestionResult
            {
                QuestionId = Id,
                Solutions = Answers.OrderBy(x => x.Index).Select(x => x.Solution ? 1 : 0).ToList(),
                Answers = Answers.OrderBy(x => x.Index).Select(x => x.Checked ? 1 : 0).ToList(),
            };

        public Question(Models.ServiceAccess.Question question)
        {
            Id = question.Id;
            Title = question.Title;
            VideoUrl = question.VideoUrl;
            ThumbnailUrl = question.ThumbnailUrl;
            IsCheckPoint = question.IsCheckPoint;
            InitAnswers(question);
            ShuffleAnswers();
        }

        private void InitAnswers(Models.ServiceAccess.Question question)
        {
            Answers = new List<Answer>();
            // Assumes Solutions has at least as many entries as Answers, since it is read with the
            // same index.
            for (int i = 0; i < question.Answers.Count; i++)
            {
                // Blank texts are dropped, but i is still stored as Index, so the stored indexes
                // can skip numbers.
                if (!string.IsNullOrWhiteSpace(question.Answers[i]))
                {
                    Answers.Add(new Answer
                    {
                        Title = question.Answers[i].Trim(),
                        Solution = question.Solutions[i],
                        Index = i,
                    });
                }
            }
        }

        /// <summary>
        /// Orders by a random key per answer; a new Random is created on each call.
        /// </summary>
        public void ShuffleAnswers()
        {
            var rnd = new Random();
            Answers = Answers.OrderBy(x => rnd.Next()).ToList();
        }

        public void ClearAnswers()
        {
            foreach (var item in Answers)
                if (item.Checked) item.Checked = false;
        }
    }
}
