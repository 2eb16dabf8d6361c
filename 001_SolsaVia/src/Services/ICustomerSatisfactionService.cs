/*
 * Declares survey calls for fetching questions for a score, logging an answer and completing a
 * survey. Each call takes a nullable CancellationToken.
 */
using SolsaVia.Core.Entities.Scorecards;

using System.Threading;
using System.Threading.Tasks;

namespace SolsaVia.Services
{
  public interface ICustomerSatisfactionService
  {
    Task<QuestionResponse> GetQuestions(int? clubId, int scoreUid, CancellationToken? cancellationToken);
    Task<bool> LogAnswer(CustomerSatisfactionRequest request, CancellationToken? cancellationToken);
    Task<bool> CompleteAnswer(CompleteSurveyRequest request, CancellationToken? cancellationToken);
  }
}
