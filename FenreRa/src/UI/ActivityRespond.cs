/*
 * Shows an incoming call message from a notification's intent and lets the user send a reply, or
 * only view it when it is a logistics call. OnCreate sets up the views and the message text.
 * OnResume cancels the notification, chooses the mode from the message text, lets the view model
 * resume, and then wires the view button. NoHistory drops the activity from the back stack once it
 * is left.
 */
namespace FenreRa.UI
{
    using Android.App;
    using Android.Content;
    using Android.Graphics;
    using Android.OS;
    using Android.Text;
    using Android.Views;
    using Android.Widget;
    using Components;
    using FenreRa.dataproxy;
    using jalriRel.Controller.view;
    using jalriRel.dataproxy;
    using jalriRel.Dataproxy;
    using jalriRel.viewmodel;
    using Java.Lang;
    using System;

    [Activity(
        Label = "ActivityRespond", 
        NoHistory = true, 
        Theme = "@style/Theme.AppCompat.Light.DarkActionBar")]
    public class ActivityRespond : BaseActivity
    {
        private TextView _messageTextView;
        private EditText _messageEditText;
        private Button _viewButton;
        private Button _backButton;
        private RespondViewModel _viewModel;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ActivityAndon);
            CredentialsHandlerAndroid credentialsHandler = new CredentialsHandlerAndroid(this);
            _viewModel = new RespondViewModel(new DialogCreator(this), credentialsHandler);
            _messageTextView = FindViewById<TextView>(Resource.Id.messageTextView);
            _messageEditText = FindViewById<EditText>(Resource.Id.messageEditText);
            _backButton = FindViewById<Button>(Resource.Id.backButton);
            _viewButton = FindViewById<Button>(Resource.Id.viewButton);

            this.FindViewById<Android.Support.Design.Widget.TextInputLayout>
                (Resource.Id.responseInputLayout).Hint = _viewModel.ResponseString;

            Title = _viewModel.TitleString;

            // The message text is filled in only when the intent carries extras.
            if (this.Intent != null && this.Intent.Extras != null)
            {
                _messageTextView.Text = _viewModel.MessageString + ":\n" + this.Intent.GetStringExtra("message");
            }

            _backButton.Click += (a, b) =>
            {
                Finish();
            };
        }

        protected override async void OnResume()
        {
            base.OnResume();

            int id = this.Intent.GetIntExtra("id", 0);
            var notificationManager = (Android.App.NotificationManager)this.ApplicationContext.GetSystemService(Context.NotificationService);
            // The notification is cancelled by the tag "id" together with the numeric id from the
            // intent, so both must match how it was posted.
            notificationManager.Cancel("id", id);

            var andonCallId = this.Intent.GetStringExtra("andon_call_id");       
            // Logistics calls are recognised only by this fixed text appearing in the message.
            var isLogisticsCall = this.Intent.GetStringExtra("message").Contains("Logistiikkakutsu");
            _backButton.Text = _viewModel.BackString;
            if (!isLogisticsCall)
            {
                // Only non-logistics calls get the send label. Logistics calls hide the reply
                // field and keep the button's layout text.
                _viewButton.Text = _viewModel.SendButtonString;
            }
            else
            {
                _messageEditText.Visibility = ViewStates.Gone;
            }
            await _viewModel.ResumeAsync(isLogisticsCall, andonCallId);

            // Runs on every resume, so the handler attached by an earlier resume is taken off
            // first and one tap sends once.
            _viewButton.Click -= ViewButton_Click;
            _viewButton.Click += ViewButton_Click;
        }

        /// <summary>
        /// Sends whatever is in the reply field through the view model.
        /// </summary>
        private void ViewButton_Click(object sender, EventArgs e)
        {
            _viewModel.SendButtonClick(_messageEditText.Text);
        }
    }
}
