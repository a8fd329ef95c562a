/*
 * Shows the general details of the view model's SelectedAndon on one screen. It picks a coloured
 * andon icon from the item's colour code and fills each text view as "label: value", using
 * localized labels from the view model. Everything is set once in OnCreateView, so the values do
 * not refresh afterwards.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

using Android.Views.InputMethods;

using FenreRa.UI.Components;
using jalriRel.Viewmodel.FragmentViewmodels;

namespace FenreRa.UI.Fragments
{
    public class AndonDetailsGeneralFragment : GenericViewPagerFragment
    {

        AndonFragmentGeneralViewModel _viewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            var view = inflater.Inflate(Resource.Layout.FragmentAndonDetailsGeneral, container, false);

            _viewModel = new AndonFragmentGeneralViewModel();

            // SelectedAndon is read right after the view model is built, and its fields are
            // dereferenced below without a null check.
            var item = _viewModel.SelectedAndon;

            ImageView imageView = view.FindViewById<ImageView>(Resource.Id.fragment_item_andon_img);

            // Colour codes map "0" to blue, "1" to yellow and "2" to red. Any other code leaves
            // the image the layout defines.
            if (item.AndonColorCode == "0")
            {
                imageView.SetImageResource(Resource.Drawable.andonblue);
            }
            if (item.AndonColorCode == "1")
            {
                imageView.SetImageResource(Resource.Drawable.andonrealyellow);
            }
            if (item.AndonColorCode == "2")
            {
                imageView.SetImageResource(Resource.Drawable.andonred);
            }

            var equipmentTextView = view.FindViewById<TextView>(Resource.Id.NameText);
            equipmentTextView.Text = item.EquipmentName;
            var idTxtView = view.FindViewById<TextView>(Resource.Id.fragment_andon_details_id_text_view);
            // The id label and value are joined with ": ". An id of 42 would show as the IdString
            // label followed by ": 42".
            idTxtView.Text = _viewModel.IdString + ": " + item.Id;

            var descriptionTxtView = view.FindViewById<TextView>(Resource.Id.fragment_andon_details_description_text_view);
            descriptionTxtView.Text = _viewModel.DescriptionString + ": " + item.AndonStatusDesc;

            var createdTxtView = view.FindViewById<TextView>(Resource.Id.fragment_andon_details_created_text_view);
            createdTxtView.Text = _viewModel.CreatedString + ": " + item.Created;

            var senderTxtView = view.FindViewById<TextView>(Resource.Id.fragment_andon_details_sender_text_view);
            senderTxtView.Text = _viewModel.SenderString + ": " + item.Sender;

            var messageTxtView = view.FindViewById<TextView>(Resource.Id.LatestMessageText);
            messageTxtView.Text = _viewModel.MessageString + ": " + item.Message;

            return view;
        }
    }
}
