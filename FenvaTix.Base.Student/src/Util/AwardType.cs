/*
 * Award kinds; the members take implicit values 0 to 3 in declared order.
 */
namespace FenvaTix.Base.Student.Util
{
    public enum AwardType
    {
        FirstTestPassed,
        TestsPassed,
        TestsPassedTwice,
        BasicTasksPassed
    }
}
