/*
 * Loads the survey questions for the score id in the launching intent, gives them all one new
 * interaction id and shows them one at a time. Each answer button logs a percentage for the
 * question on show and moves on. After the last question the survey is completed, a thanks toast
 * shows and the screen finishes. Every service call goes through RunAsync, which retries the work
 * after a login on an unauthorized error and otherwise shows a snackbar.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using Google.Android.Material.Snackbar;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Survey
{
    /// <summary>
    /// The satisfaction survey for a score, opened from its inbox message: each question is
    /// answered on the SurveyAnswer scale, then the survey is completed and the screen closes.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class StokOMeterActivity : SubActivity
    {
        /// <summary>
        /// Indexed by (int)answer - 1, so the SurveyAnswer values must run from 1 to 5; any other
        /// value throws in OnCreate.
        /// </summary>
        private static readonly int[] AnswerButtonIds =
        {
            Resource.Id.stokometer_answer_1, Resource.Id.stokometer_answer_2, Resource.Id.stokometer_answer_3,
            Resource.Id.stokometer_answer_4, Resource.Id.stokometer_answer_5
        };

        /// <summary>
        /// Index of the question on show; it equals the question count once every question is
        /// answered.
        /// </summary>
        private int _current;
        private TextView _questionText;
        /// <summary>
        /// Null until the load in OnCreate succeeds, which is why RunAsync's error path checks it.
        /// </summary>
        private IList<QuestionModel> _questions;

        public ICustomerSatisfactionService CustomerSatisfactionService { get; set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_stokometer);
            InitializeToolbar();

            _questionText = FindViewById<TextView>(Resource.Id.stokometer_question);
            foreach (SurveyAnswer answer in Enum.GetValues(typeof(SurveyAnswer)))
                FindViewById<Button>(AnswerButtonIds[(int)answer - 1]).Click += async (sender, e) => await AnswerAsync(answer);
            // Kept off until ShowQuestion has a question to show, and off again while each answer
            // is being sent.
            SetAnswersEnabled(false);

            await RunAsync(async () =>
            {
                // 0 when the extra is absent.
                var scoreId = Intent.GetIntExtra("solsavia.stokometer.surveyScoreId", 0);
                // A null question list counts as empty, which goes straight to the thanks toast
                // without completing anything on the service.
                _questions = (await CustomerSatisfactionService.GetQuestions(null, scoreId, null)).Questions ?? new List<QuestionModel>();
                // All the answers given on this screen belong to one interaction.
                var interactionUid = Guid.NewGuid().ToString();
                foreach (var question in _questions)
                    question.InteractionUid = interactionUid;
                ShowQuestion();
            });
        }

        /// <summary>
        /// Sends the answer as a percentage (VerySad 0 to VeryHappy 100), then shows the next
        /// question, or completes the survey after the last one.
        /// </summary>
        private async System.Threading.Tasks.Task AnswerAsync(SurveyAnswer answer)
        {
            SetAnswersEnabled(false);
            await RunAsync(async () =>
            {
                var question = _questions[_current];
                // Value 1 gives 0, value 3 gives (3 - 1) * 25 = 50, and value 5 gives 100.
                int? stokedPercentage = ((int)answer - 1) * 25;
                await CustomerSatisfactionService.LogAnswer(new CustomerSatisfactionRequest
                {
                    InteractionUid = question.InteractionUid,
                    QuestionId = question.SVQuestionId,
                    StokedPercentage = stokedPercentage
                }, null);
                question.Answer = stokedPercentage;
                // Advances only after LogAnswer returns, so a failed send leaves the same question
                // on show with its buttons enabled again.
                _current++;
                ShowQuestion();
            });
        }

        private void ShowQuestion()
        {
            if (_current < _questions.Count)
            {
                _questionText.Text = _questions[_current].QuestionText;
                SetAnswersEnabled(true);
                return;
            }

            // Not awaited, but RunAsync catches its own failures; the completion uses the
            // interaction id that every question shares.
            RunAsync(async () =>
            {
                if (_questions.Count > 0)
                    await CustomerSatisfactionService.CompleteAnswer(new CompleteSurveyRequest { InteractionUid = _questions[0].InteractionUid }, null);
                Toast.MakeText(this, Resource.String.stokometer_thanks, ToastLength.Short).Show();
                Finish();
            });
        }

        private void SetAnswersEnabled(bool enabled)
        {
            foreach (var id in AnswerButtonIds)
                FindViewById<Button>(id).Enabled = enabled;
        }

        private async System.Threading.Tasks.Task RunAsync(Func<System.Threading.Tasks.Task> work)
        {
            try
            {
                await work();
            }
            catch (SolsaVia.Services.UnauthorizedAccessException)
            {
                // The retry runs the whole work again; in OnCreate that reloads the questions
                // under a new interaction id.
                SecurityManager.RequireLogin(async () => await RunAsync(work));
            }
            catch (Exception ex)
            {
                var message = ex is ApiServiceException ? ex.Message
                    : GetString(ex is ServiceUnreachableException ? Resource.String.message_service_offline : Resource.String.message_unexpected_error);
                Snackbar.Make(_questionText, message, Snackbar.LengthLong).Show();
                // Buttons stay disabled when loading failed or when only the completion was left.
                SetAnswersEnabled(_questions != null && _current < _questions.Count);
            }
        }
    }
}
