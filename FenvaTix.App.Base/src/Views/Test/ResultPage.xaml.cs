/*
 * Shows a test's result page, initializing its controls and then calling SaveResult during
 * construction.
 */
namespace FenvaTix.App.Base.Views.Test
{
    public partial class ResultPage : ResultPageBase
    {
        public ResultPage(FenvaTix.Base.Student.Session.Test.Test test) : base(test)
        {
            InitializeComponent();
            SaveResult();
        }
    }
}
