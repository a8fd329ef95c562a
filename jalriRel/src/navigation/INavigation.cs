/*
 * Contract for moving between the app's screens. It has one method per destination, and some carry
 * what the target screen needs: a work time, material, expense, call id, equipment id or flag.
 * QuitApplication and Finish leave or close the current screen.
 */
using jalriRel.datamodel;

namespace jalriRel.navigation
{
    public interface INavigation
    {
        void NavigateNewJob();
        void NavigateCreateNewJob();
        void NavigateQueuedJobs();
        void NavigateAllJobs();
        void NavigateJobDetails(bool clearTop);
        void NavigateAddWorkTime(GaltaZoWorkTime worktime);
        void NavigateAddMaterials(GaltaZoMaterial material);
        void NavigateAddExpenses(GaltaZoExpense expense);
        void NavigateAndonQueue();
        void NavigateAndonAll();
        void NavigateAndonDetails();
        void NavigateLogin();
        /// <summary>
        /// This overload adds a goToRespond flag and takes the same two ids as NavigateRespondPage.
        /// </summary>
        void NavigateLogin(bool goToRespond, string andonCallId, string eqId);
        void NavigateSettings();
        void NavigateRespondPage(string andonCallId, string eqId);
        void NavigateMainMenu();
        void NavigateHome();
        void NavigateEquipmentDetails();
        void NavigateLogout();
        void NavigateCreateFaultReport(bool createOnlyFaultReport);
        void NavigateSendMessage(int targetState);
        void NavigateAndonMenu();
        void NavigateRegister();
        void QuitApplication();
        void Finish();
    }
}
