/*
 * String constants for report reasons; some names differ from their values, as Deprecated carries
 * "SITUATION_DOES_NOT_EXIST".
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class ReportType
	{
		public const string WrongAnswer = "INCORRECT_QUESTION";
		public const string Duplicate = "DUPLICATE";
		public const string Deprecated = "SITUATION_DOES_NOT_EXIST";
		public const string Person = "UNCOVERED_LICENSEPLATE_OR_PERSON";
		public const string Spelling = "INCORRECT_SPELLING";
		public const string Other = "OTHER";
	}
}
