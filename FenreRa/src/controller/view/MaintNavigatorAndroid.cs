/*
 * Maps INavigation requests to Android screens, mostly by building an explicit Intent for an
 * activity type on the stored Context and starting it from that same Context. A context must come
 * from the constructor or SetContext before any launch. SetCurrentActivity must be called before
 * NavigateJobDetails with clearTop and before NavigateRespondPage, which both use that activity.
 * The add screens for work time, materials and expenses receive their item as a JSON string extra,
 * while the respond screen receives two plain string extras.
 */
using System;
using System.Text;
using Android.Content;
using Android.OS;
using jalriRel.datamodel;
using jalriRel.navigation;
using Newtonsoft.Json;
using Exception = System.Exception;

using Android.App;
using FenreRa.UI;

namespace FenreRa.controller.view
{
    
    [Activity]
    public class MaintNavigatorAndroid : INavigation
    {
        
        /// <summary>
        /// Used both to build each Intent and to start it; it stays null until set, so every
        /// launching method depends on it.
        /// </summary>
        private Context _context;
        /// <summary>
        /// Activity that some methods finish, alone or with its task; only SetCurrentActivity
        /// assigns it.
        /// </summary>
        private Activity _currentActivity;

        public void SetCurrentActivity(Activity activity)
        {
            _currentActivity = activity;
        }

        public void SetContext(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Leaves the context null, so SetContext must be called before any navigation.
        /// </summary>
        public MaintNavigatorAndroid()
        {
        }

        public MaintNavigatorAndroid(Context context)
        {
            _context = context;
        }

        public void NavigateNewJob()
        {
            Intent intent = new Intent(_context, typeof(ActivityNewJobEquipmentList));
            _context.StartActivity(intent);
        }

        public void NavigateCreateNewJob()
        {
            Intent intent = new Intent(_context, typeof(ActivityNewJob));
            _context.StartActivity(intent);
        }

        public void NavigateQueuedJobs()
        {
        }

        public void NavigateAllJobs()
        {
        }

        /// <summary>
        /// With clearTop, the Intent gets ClearTop, so an existing ActivityJobDetails in the task
        /// is reused and the activities above it are removed; the current activity is also finished
        /// before the launch.
        /// </summary>
        public void NavigateJobDetails(bool clearTop)
        {
            Intent intent = new Intent(_context, typeof(ActivityJobDetails));
            if (clearTop)
            {
                intent.AddFlags(ActivityFlags.ClearTop);
                // The field is not null-checked here, so SetCurrentActivity must have been called
                // first or this line throws.
                _currentActivity.Finish();
            }
            _context.StartActivity(intent);
        }

        public void NavigateAddWorkTime(GaltaZoWorkTime worktime)
        {
            // A null work time opens an empty add screen; otherwise the item is serialized with
            // Json.NET and passed as a string extra under KeyWorkTimeExtra.
            if (worktime != null)
            {
                Intent intent = new Intent(_context, typeof(ActivityAddWorktime));
                Bundle extras = new Bundle();
                // Any exception from serializing or launching is caught, and then no screen opens.
                try
                {
                    extras.PutString("KeyWorkTimeExtra", JsonConvert.SerializeObject(worktime));
                    intent.PutExtras(extras);
                    _context.StartActivity(intent);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                Intent intent = new Intent(_context, typeof(ActivityAddWorktime));
                _context.StartActivity(intent);
            }
        }

        public void NavigateAddMaterials(GaltaZoMaterial material)
        {
            // Same pattern as work time: null opens a blank screen, otherwise the material travels
            // as JSON under KeyMaterialExtra.
            if (material != null)
            {
                Intent intent = new Intent(_context, typeof(ActivityAddMaterial));
                Bundle extras = new Bundle();
                try
                {
                    extras.PutString("KeyMaterialExtra", JsonConvert.SerializeObject(material));
                    intent.PutExtras(extras);
                    _context.StartActivity(intent);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                Intent intent = new Intent(_context, typeof(ActivityAddMaterial));
                _context.StartActivity(intent);
            }
        }

        public void NavigateAddExpenses(GaltaZoExpense expense)
        {
            // Same pattern again: null opens a blank screen, otherwise the expense travels as JSON
            // under KeyExpenseExtra.
            if (expense != null)
            {
                Intent intent = new Intent(_context, typeof(ActivityAddExpense));
                Bundle extras = new Bundle();
                try
                {
                    extras.PutString("KeyExpenseExtra", JsonConvert.SerializeObject(expense));
                    intent.PutExtras(extras);
                    _context.StartActivity(intent);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                Intent intent = new Intent(_context, typeof(ActivityAddExpense));
                _context.StartActivity(intent);
            }
        }

        public void NavigateAndonQueue()
        {
        }

        public void NavigateAndonAll()
        {
        }

        public void NavigateAndonDetails()
        {
            Intent intent = new Intent(_context, typeof(ActivityAndonDetails));
            _context.StartActivity(intent);
        }

        public void NavigateAndonMenu()
        {
        }

        public void NavigateLogin()
        {
            Intent intent = new Intent(_context, typeof(ActivityLogin));
            _context.StartActivity(intent);
        }

        public void NavigateLogin(bool _goToRespond, String _andonCallId, String _eqId)
        {
            // Builds a login view path; query arguments are appended only when _goToRespond is
            // true and both ids are non-null, e.g. ids a and b give
            // ?gotorespondpage=true&andonCallId=a&eqId=b.
            var sb = new StringBuilder();
            sb.Append("/galtaZo;component/Views/LoginView.xaml");
            // goto respond page
            if (_goToRespond && _andonCallId != null && _eqId != null)
            {
                sb.Append("?gotorespondpage=true");
                sb.Append("&andonCallId=");
                sb.Append(_andonCallId);
                sb.Append("&eqId=");
                sb.Append(_eqId);
            }
        }

        public void NavigateSettings()
        {
            Intent intent = new Intent(_context, typeof(ActivitySettings));
            _context.StartActivity(intent);
        }

        public void NavigateRespondPage(String andonCallId, String message)
        {
            Intent intent = new Intent(_context, typeof(ActivityRespond));
            Bundle extras = new Bundle();
            try
            {
                // The text goes under the key message and the call id under andon_call_id.
                extras.PutString("message", message);
                extras.PutString("andon_call_id", andonCallId);
                intent.PutExtras(extras);
                // If _currentActivity was never set, this check throws, the catch absorbs it and
                // no respond screen opens.
                if (_currentActivity.GetType() == typeof(ActivityDialog))
                {
                    // A dialog activity is finished first so that it does not remain beneath the
                    // respond screen.
                    _currentActivity.Finish();
                }
                _context.StartActivity(intent);
            }
            catch (Exception)
            {
            }
        }

        public void NavigateMainMenu()
        {
            Intent intent = new Intent(_context, typeof(ActivityMainMenu));
            _context.StartActivity(intent);
        }

        public void NavigateHome()
        {
        }

        private void RootFrame_Navigated(object sender)
        {
        }

        public void NavigateEquipmentDetails()
        {
            Intent intent = new Intent(_context, typeof(ActivityEquipmentDetails));
            _context.StartActivity(intent);
        }

        public void NavigateLogout()
        {
        }

        public void NavigateCreateFaultReport(bool createOnlyFaultReport)
        {
            Intent intent = new Intent(_context, typeof(ActivityCreateFaultReport));
            if (createOnlyFaultReport)
            {
                // The flag is added only when true; otherwise the extra is simply absent from the
                // Intent.
                intent.PutExtra("create_only_fault_report", true);
            }
            _context.StartActivity(intent);
        }


        public void NavigateSendMessage(int _targetState)
        {
            var sb = new StringBuilder();
            sb.Append("/galtaZo;component/views/SendMessageView.xaml");
            // A negative _targetState adds no query; 0 or more is appended, e.g. 3 gives
            // ?targetstate=3.
            if (0 <= _targetState)
            {
                sb.Append("?targetstate=");
                sb.Append(_targetState);
            }
        }

        public void NavigateRegister()
        {
            Intent intent = new Intent(_context, typeof(ActivityRegister));
            _context.StartActivity(intent);
        }

        public void QuitApplication()
        {
            // Finishes the current activity and the activities below it with the same affinity,
            // then kills the process; with no activity set, only the kill runs.
            _currentActivity?.FinishAffinity();
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public void Finish()
        {
            // Does nothing when no current activity has been set.
            _currentActivity?.Finish();
        }
    }
}
