/*
 * Drives the app through an AppSession from login into a job's screens, and checks each step
 * against the screen text that every Do call returns, on a seed holding one open oil-leak job on a
 * press. OpenOilLeak opens a tab of that existing job and NewJobFor opens the new-job form. Photo
 * writes a test image into the session's data folder for album and camera picks, and ReadJob
 * checks what the server stored by logging in over HTTP apart from the app. Several tests stop the
 * backend partway with Backend.Dispose to see how the screens behave when reloads and downloads
 * fail.
 */
using Android.App;
using SkiaSharp;
using Xunit;

namespace FenreRa.Tests
{
    /// <summary>
    /// A new job and a job's details (jobs 42-54), from the launcher, against the seed of
    /// stubs/Backend/data.json: jdoe's job SO-5001 "Oil leak" on Press 1 is the second row of My Jobs.
    /// </summary>
    public class JobTests
    {
        /// <summary>Logs in and opens SO-5001 on the tab at this position (General, Additional, Photos, Documents).</summary>
        private static string OpenOilLeak(AppSession app, int tab)
        {
            // Each step returns the screen dump after it, and only the last one is handed back, so
            // callers can assert on the opened tab without another step. Pager position 1 is the
            // jobs tab, and row 1 of My Jobs is the oil leak job because the seed puts another job
            // at row 0.
            app.LogIn();
            app.Do(p => p.Tap("pager", 1));
            app.Do(p => p.Tap("myJobsList", 1));
            return app.Do(p => p.Tap("jobdetails_viewpager", tab));
        }

        /// <summary>Logs in and starts a new job for the equipment at this position under Tampere plant.</summary>
        private static string NewJobFor(AppSession app, int equipment)
        {
            // Group 1 of the equipment tree is expanded first, so the second tap on
            // newJobAssetListView picks the child row at the given equipment index. Its screen
            // dump is returned so the caller can check the chosen equipment name.
            app.LogIn();
            app.Do(p => p.Tap("pager", 1));
            app.Do(p => p.Tap("buttonNewJob"));
            app.Do(p => p.Tap("newJobAssetListView", 1));
            return app.Do(p => p.Tap("newJobAssetListView", 1, equipment));
        }

        /// <summary>The job as the server keeps it, read in a session of its own.</summary>
        private static string ReadJob(AppSession app, string id)
        {
            // The client's default handler keeps the login cookie, so the second post runs inside
            // the session the first one opened, separate from the app's own session.
            using var http = new HttpClient { BaseAddress = new Uri(app.Backend.Url + "/index.php/") };
            // A failed login throws here, instead of letting the job lookup return an error body
            // that the callers' Contains checks would only fail to match.
            http.PostAsync("auth/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["login"] = "jdoe@example.com", ["password"] = "secret" })).Result.EnsureSuccessStatusCode();
            // Blocks on Result and returns the body as raw JSON text without checking the status,
            // so callers assert on fragments of the serialised fields.
            return http.PostAsync("tp/get_so_by_id", new FormUrlEncodedContent(new Dictionary<string, string> { ["so_id"] = id })).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>A photo of this size in the phone's data folder, as a camera or the album holds it.</summary>
        private static string Photo(AppSession app, int width, int height)
        {
            // Every call writes to the same photo.jpg and replaces any earlier one; that name
            // comes back as the document name the new-job test expects.
            var path = Path.Combine(app.DataDir, "photo.jpg");
            using var bitmap = new SKBitmap(width, height);
            // The canvas is disposed before Encode, so the red fill is finished on the bitmap by
            // the time it is turned into JPEG bytes at quality 90.
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Red);
            }

            File.WriteAllBytes(path, bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            return path;
        }

        [Fact]
        public void ANewJobIsSavedWithWhatWasEnteredAndItsPhotoAndShowsInMyJobs()
        {
            using var app = new AppSession();
            // Equipment index 0 under group 1 is Press 1, and the form's label must show it before
            // any field is filled.
            Assert.Contains("newJobAssetNameLabel TextView \"Press 1\"", NewJobFor(app, 0));

            app.Do(p => p.Type("newJobJobEditText", "Valve swap"));
            app.Do(p => p.Type("newJobDescriptionEditText", "Replace the relief valve"));
            app.Do(p => p.Type("newJobRefNoEditText", "PO-9"));
            // Position 1 of both spinners becomes the Inspection type and Normal priority that the
            // list row and the details screen check after saving.
            app.Do(p => p.Tap("jobSpinner", 1));
            app.Do(p => p.Tap("prioritySpinner", 1));
            app.Do(p => p.Type("StartDatePicker", "2030-03-04"));
            app.Do(p => p.Type("StartTimePicker", "8:30"));
            app.Do(p => p.Type("EndDatePicker", "2030-03-05"));
            app.Do(p => p.Type("EndTimePicker", "16:00"));
            app.Do(p => p.Tap("AlbumButton"));
            // A file holding plain text instead of image bytes is picked from the album, and the
            // form must get through it with no crash marker on the screen.
            var damaged = Path.Combine(app.DataDir, "damaged.jpg");
            File.WriteAllText(damaged, "no picture");
            Assert.DoesNotContain("-- crash", app.Do(p => p.Pick(damaged)));
            app.Do(p => p.Tap("AlbumButton"));
            Assert.Contains("NewJobImageView ImageView picture 48x64", app.Do(p => p.Pick(Photo(app, 64, 48))));
            // A push notification for an andon call arrives while the form is open, and closing
            // its dialog must leave the picked photo in the preview.
            app.Do(p => p.Push(new Dictionary<string, string> { ["message"] = "Andon: Lathe - Chuck loose (mike)", ["andon_call_id"] = "900" }));
            Assert.Contains("NewJobImageView ImageView picture 48x64", app.Do(p => p.Dialog("Close")));
            app.Do(p => p.Type("PhotoDescriptionEditText", "The old valve"));
            // Saving returns to the equipment list rather than to a job, so Back is needed to
            // reach the main menu's job list.
            Assert.StartsWith("== ActivityNewJobEquipmentList", app.Do(p => p.Tap("SaveButton")));

            app.Do(p => p.Back());
            // The new job only shows after Refresh. It takes row 0 with the next free number,
            // SO-5005, ahead of the seeded jobs.
            Assert.Contains("[0] #SO-5005  | Press 1 | Description: Replace the relief valve | Status: New | Type: Inspection", app.Do(p => p.Tap("buttonRefresh")));
            Assert.Contains("job_priority TextView \"Priority: Normal\"", app.Do(p => p.Tap("myJobsList", 0)));
            // Both the Photos and the Documents tab show the saved photo: as a picture at index 0,
            // and as a document named photo.jpg with the description typed for it.
            Assert.Contains("[0] picture 48x64", app.Do(p => p.Tap("jobdetails_viewpager", 2)));
            Assert.Contains("Name: photo.jpg | Description: The old valve", app.Do(p => p.Tap("jobdetails_viewpager", 3)));
            // The server keeps typed times zero-padded, so 8:30 on the picker comes back as 08:30
            // beside the reference number when the job is read by id 5005.
            Assert.Contains("\"customer_ref_no\":\"PO-9\",\"planned_start_date\":\"2030-03-04 08:30\",\"planned_end_date\":\"2030-03-05 16:00\"", ReadJob(app, "5005"));
            // AndroidHost must record no fault over the whole run, including the damaged album
            // pick.
            Assert.Empty(AndroidHost.Faults);
        }

        [Fact]
        public void SavingANewJobWithoutNameAndDescriptionSaysSoAndKeepsTheForm()
        {
            using var app = new AppSession();
            NewJobFor(app, 1);

            // ReplaceLineEndings turns the dump's line breaks into \n, so the expected two-line
            // message matches on any platform. The description error comes before the name error.
            Assert.Contains("dialogMessage TextView \"Insert description\nPlease insert name\n\"", app.Do(p => p.Tap("SaveButton")).ReplaceLineEndings("\n"));
            app.Do(p => p.Dialog("Close"));
            app.Do(p => p.Type("newJobJobEditText", "Guard check"));
            // With the name filled, only the description error is left, which shows the check is
            // redone on each save.
            Assert.Contains("dialogMessage TextView \"Insert description\n\"", app.Do(p => p.Tap("SaveButton")).ReplaceLineEndings("\n"));

            // Closing the dialog leaves the form open with the typed name still in it.
            Assert.Contains("newJobJobEditText EditText \"Guard check\"", app.Do(p => p.Dialog("Close")));
        }

        [Fact]
        public void TheGeneralTabShowsTheJobAndItsWorkTimesWhichAreAddedAndEdited()
        {
            using var app = new AppSession();
            var screen = OpenOilLeak(app, 0);
            Assert.Contains("job_name TextView \"Name: Oil leak\"", screen);
            Assert.Contains("[0] Located the leak | 1.5", screen);
            // The seeded work time is dated the day before the run, so the expected picker date is
            // computed from today.
            var yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
            Assert.Contains("select_date_date_picker DatePicker " + yesterday, app.Do(p => p.Tap("work_time_list", 0)));
            // Back leaves the edit form without saving it.
            app.Do(p => p.Back());

            app.Do(p => p.Tap("button_add_work_time"));
            app.Do(p => p.Type("select_date_date_picker", "2030-05-06"));
            app.Do(p => p.Tap("select_type_spinner", 1));
            app.Do(p => p.Type("hours_edit_text", "2h"));
            app.Do(p => p.Type("minutes_edit_text", "15"));
            app.Do(p => p.Type("notes_edit_text", "Changed the seals"));
            // Hours that are no number are asked for again, and the form then saves.
            Assert.Contains("Insert duration", app.Do(p => p.Tap("submit_button")));
            app.Do(p => p.Dialog("Close"));
            app.Do(p => p.Type("hours_edit_text", "2"));
            // 2 hours and 15 minutes are listed as 2.25 hours, and the new entry takes row 0 above
            // the seeded one.
            Assert.Contains("[0] Changed the seals | 2.25", app.Do(p => p.Tap("submit_button")));

            // Opening the saved row refills the form with its date and with the chosen type,
            // starred at spinner position 1.
            screen = app.Do(p => p.Tap("work_time_list", 0));
            Assert.Contains("select_date_date_picker DatePicker 2030-05-06", screen);
            Assert.Contains("*[1] Overtime", screen);
            app.Do(p => p.Type("hours_edit_text", "3"));
            // Changing only the hours to 3 updates the same row to 3.25 rather than adding a row;
            // the seeded entry stays at index 1.
            screen = app.Do(p => p.Tap("submit_button"));
            Assert.Contains("[0] Changed the seals | 3.25", screen);
            Assert.Contains("[1] Located the leak | 1.5", screen);
        }

        [Fact]
        public void TheAdditionalTabShowsExpensesWhichAreAddedAndEdited()
        {
            using var app = new AppSession();
            Assert.Contains("[0] Taxi to site | 25", OpenOilLeak(app, 1));

            app.Do(p => p.Tap("add_expense_button"));
            app.Do(p => p.Type("add_expense_date_picker", "2030-05-07"));
            app.Do(p => p.Tap("add_expense_type_spinner", 1));
            app.Do(p => p.Type("add_expense_units_edit_text", "3x"));
            app.Do(p => p.Type("add_expense_unit_price_edit_text", "9.5"));
            app.Do(p => p.Type("add_expense_currency_edit_text", "EUR"));
            app.Do(p => p.Type("add_expense_notes_edit_text", "Lunch"));
            // Units that are no number are asked for again, and the form then saves.
            Assert.Contains("Please insert number of units", app.Do(p => p.Tap("submit_button")));
            app.Do(p => p.Dialog("Close"));
            app.Do(p => p.Type("add_expense_units_edit_text", "3"));
            // 3 units at 9.5 give the listed total of 28.5.
            Assert.Contains("[0] Lunch | 28.5", app.Do(p => p.Tap("submit_button")));

            var screen = app.Do(p => p.Tap("additional_expense_list", 0));
            Assert.Contains("add_expense_date_picker DatePicker 2030-05-07", screen);
            Assert.Contains("*[1] Meals", screen);
            app.Do(p => p.Type("add_expense_units_edit_text", "4"));
            screen = app.Do(p => p.Tap("submit_button"));
            // Raising the units to 4 gives 4 × 9.5 = 38 on the same row, with the seeded expense
            // still below it.
            Assert.Contains("[0] Lunch | 38", screen);
            Assert.Contains("[1] Taxi to site | 25", screen);

            // When a reload of the tab fails, the expenses shown still open on a tap.
            app.Backend.Dispose();
            // Opening the add form and going Back makes the tab reload, which fails while the
            // backend is stopped. The old rows stay listed and still open with their saved units.
            app.Do(p => p.Tap("add_expense_button"));
            Assert.Contains("[0] Lunch | 38", app.Do(p => p.Back()));
            Assert.Contains("add_expense_units_edit_text EditText \"4\"", app.Do(p => p.Tap("additional_expense_list", 0)));
        }

        [Fact]
        public void TheAdditionalTabShowsMaterialsWhichAreAddedAndEdited()
        {
            using var app = new AppSession();
            Assert.Contains("[0] Seal 40mm | 9", OpenOilLeak(app, 1));

            app.Do(p => p.Tap("add_material_button"));
            app.Do(p => p.Tap("add_material_supplier_spinner", 1));
            app.Do(p => p.Tap("add_material_quantity_type_spinner", 1));
            app.Do(p => p.Type("add_material_sstl_edit_text", "OIL-5"));
            app.Do(p => p.Type("add_material_quantity_edit_text", "5x"));
            app.Do(p => p.Type("add_material_unit_price_edit_text", "3"));
            app.Do(p => p.Type("add_material_currency_edit_text", "EUR"));
            app.Do(p => p.Type("add_material_notes_edit_text", "Hydraulic oil"));
            // A quantity that is no number is asked for again, and the form then saves.
            Assert.Contains("Please insert quantity", app.Do(p => p.Tap("submit_button")));
            app.Do(p => p.Dialog("Close"));
            app.Do(p => p.Type("add_material_quantity_edit_text", "5"));
            // A quantity of 5 at unit price 3 is listed as 15.
            Assert.Contains("[0] Hydraulic oil | 15", app.Do(p => p.Tap("submit_button")));

            // The reopened material keeps both the supplier and the quantity type at spinner
            // position 1, each starred.
            var screen = app.Do(p => p.Tap("additional_material_list", 0));
            Assert.Contains("*[1] Bearings Ltd", screen);
            Assert.Contains("*[1] l", screen);
            app.Do(p => p.Type("add_material_quantity_edit_text", "6"));
            screen = app.Do(p => p.Tap("submit_button"));
            // A quantity of 6 gives 6 × 3 = 18 on the same row, and the seeded seal stays at index
            // 1.
            Assert.Contains("[0] Hydraulic oil | 18", screen);
            Assert.Contains("[1] Seal 40mm | 9", screen);
        }

        [Fact]
        public void ThePhotosTabShowsThumbnailsOneFullSizeOnTapAndAddsPhotosFromAlbumAndCamera()
        {
            using var app = new AppSession();
            // The seeded photo shows as a 16x16 thumbnail. Tapping it opens a dialog with the
            // image, and tapping that image closes the dialog.
            Assert.Contains("[0] picture 16x16", OpenOilLeak(app, 2));
            Assert.Contains("-- dialog" + Environment.NewLine + "  imageView ImageView picture 16x16", app.Do(p => p.Tap("gridView", 0)));
            Assert.DoesNotContain("-- dialog", app.Do(p => p.Tap("imageView")));

            // One 1600x1200 file serves both the album pick and the camera pick, and each lands as
            // a 64x128 thumbnail after the existing one.
            var photo = Photo(app, 1600, 1200);
            app.Do(p => p.Tap("Choose_Button"));
            Assert.Contains("[1] picture 64x128", app.Do(p => p.Pick(photo)));
            app.Do(p => p.Tap("Photo_Button"));
            Assert.Contains("[2] picture 64x128", app.Do(p => p.Pick(photo)));

            // Going Back and reopening the job reloads the photos from the server. There the two
            // new ones come first at 600x800, and the seeded one moves to index 2.
            app.Do(p => p.Back());
            app.Do(p => p.Tap("myJobsList", 1));
            var screen = app.Do(p => p.Tap("jobdetails_viewpager", 2));
            Assert.Contains("[0] picture 600x800", screen);
            Assert.Contains("[1] picture 600x800", screen);
            Assert.Contains("[2] picture 16x16", screen);
            Assert.Empty(AndroidHost.Faults);
        }

        [Fact]
        public void TheDocumentsTabListsTheJobsDocumentsOpensOneAndUploadsOne()
        {
            using var app = new AppSession();
            Assert.Contains("[0] Id: 78 | Name: leak.png | Description: Leak under the press", OpenOilLeak(app, 3));

            // Tapping a document saves it under the sdcard folder of the data directory. Decoding
            // the file shows a real image arrived, and the last request's intent points at that
            // file.
            app.Do(p => p.Tap("documents_list", 0));
            var downloaded = Path.Combine(app.DataDir, "sdcard", "leak.png");
            Assert.Equal(16, SKBitmap.Decode(downloaded).Width);
            Assert.Equal(downloaded, AndroidHost.Requests.Last().Intent.Data.Path);
            app.Do(p => p.Back());

            var document = Path.Combine(app.DataDir, "pump.manual.txt");
            File.WriteAllText(document, "Pump manual");
            app.Do(p => p.Tap("new_document_button"));
            // Picking a file opens a dialog asking for a description, and Ok uploads the file.
            Assert.Contains("Please fill out the description.", app.Do(p => p.Pick(document)));
            app.Do(p => p.Type("description_edittext", "Pump manual, v2"));
            var screen = app.Do(p => p.Dialog("Ok"));
            // The upload gets id 79 and takes row 0, which moves the seeded document to row 1.
            Assert.Contains("[0] Id: 79 | Name: pump.manual.txt | Description: Pump manual, v2", screen);
            Assert.Contains("[1] Id: 78 | Name: leak.png", screen);
            // The name has two dots, and the expected type text/plain matches its last extension;
            // the file opens from the downloaded copy through a file URI.
            Assert.Contains("-- request: android.intent.action.VIEW file://" + Path.Combine(app.DataDir, "sdcard", "pump.manual.txt") + " text/plain",
                app.Do(p => p.Tap("documents_list", 0)));
            app.Do(p => p.Back());

            // With the backend stopped, a failed download shows a toast and makes no view request,
            // even though the seeded file was downloaded earlier in this test.
            app.Backend.Dispose();
            screen = app.Do(p => p.Tap("documents_list", 1));
            Assert.Contains("-- toast: Failed to download document", screen);
            Assert.DoesNotContain("-- request", screen);
            // Tapping swipe_container reloads the list. With the backend down, the list is cleared
            // and shows the empty text instead of the earlier rows.
            screen = app.Do(p => p.Tap("swipe_container"));
            Assert.Contains("noItemsFound TextView \"No data to display\"", screen);
            Assert.DoesNotContain("leak.png", screen);
        }

        [Fact]
        public void CompletingAfterConfirmingClosesTheJobOnTheServerAndShowsTheMainMenu()
        {
            using var app = new AppSession();
            OpenOilLeak(app, 0);

            // Completing asks first, and Cancel keeps the details screen without changing the job.
            Assert.Contains("Do you want to complete the job?", app.Do(p => p.Tap("complete_job_button")));
            Assert.StartsWith("== ActivityJobDetails", app.Do(p => p.Dialog("Cancel")));
            app.Do(p => p.Tap("complete_job_button"));
            Assert.StartsWith("== ActivityMainMenu", app.Do(p => p.Dialog("Ok")));

            // The completed job drops out of My Jobs, and the server holds it with status_id 11.
            Assert.DoesNotContain("SO-5001", app.Do(p => p.Tap("pager", 1)));
            Assert.Contains("\"status_id\":\"11\"", ReadJob(app, "5001"));
        }
    }
}
