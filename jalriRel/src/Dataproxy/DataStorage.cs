/*
 * Holds the app's shared state in one lazily created instance: the session cookies and current
 * user, the current selections, the lists loaded from the server and many name and id lookup
 * lists. Code reaches it through Storage, and BackendManager copies Cookies into each request's
 * handler, while its login fills Cookies and CurrentUser.Password. The constructor runs
 * InitializeVariables, and calling that again later swaps every collection for a new empty one.
 * The equipment helpers look items up in Equipment by position or by Id.
 */
using jalriRel.controller.view;
using jalriRel.Datamodel;
using jalriRel.datamodel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;

namespace jalriRel.dataproxy
{
    // Singleton-esque object for easy global data access
    // Not thread safe
    public class DataStorage
    {
        // Singleton instance
        private static DataStorage _sStorage;
        /// <summary>
        /// Private so the only instance comes from Storage.
        /// </summary>
        private DataStorage()
        {
            // Running the reset here means every collection and Cookies is already non-null on the
            // first read of Storage, so callers can add items without checking for null.
            InitializeVariables();
        }

        /// <summary>
        /// Lazily creates the single instance on first access. The null check is not locked, so two
        /// threads racing on first access can each build one.
        /// </summary>
        public static DataStorage Storage
        {
            get { return _sStorage ?? (_sStorage = new DataStorage()); }
        }

        /// <summary>
        /// Of all the flags below, InitializeVariables resets only HasLoadedData; the others keep
        /// their values across a reset.
        /// </summary>
        public bool HasLoadedData { get; set; }
        public bool IsVisible { get; set; }


        /// <summary>
        /// The login overload of BackendManager.DoRequest does not set this flag, and
        /// InitializeVariables does not clear it.
        /// </summary>
        public bool UserIsLoggedIn { get; set; }

        /// <summary>
        /// Because a reset leaves these pairs alone, HasLoadedJobs or HasLoadedEquipment can still
        /// be true right after Jobs or Equipment has been emptied.
        /// </summary>
        public bool IsLoadingJobs { get; set; }
        public bool HasLoadedJobs { get; set; }

        public bool IsLoadingQueuedJobs { get; set; }
        public bool HasLoadedQueuedJobs { get; set; }

        public bool IsLoadingEquipment { get; set; }
        public bool HasLoadedEquipment { get; set; }

        public bool IsTypesLoaded { get; set; }

        public bool IsBackButtonDisabled { get; set; }

        /// <summary>
        /// InitializeVariables does not assign this, so it stays null until something sets it.
        /// </summary>
        public string CurrentLanguage { get; set; }

        /// <summary>
        /// These raw strings are also not assigned by InitializeVariables; they start null and
        /// survive a reset with their old text.
        /// </summary>
        public string TypeData { get; set; }
        public string FaultData { get; set; }
        public string TeamData { get; set; }
        public string UsersData { get; set; }
        public string MaterialsData { get; set; }
        public string ExpensesData { get; set; }
        public string WorkTimeData { get; set; }
        
        /// <summary>
        /// A reset sets both message fields to empty strings rather than null.
        /// </summary>
        public string MessageSender { get; set; }
        public string MessageContent { get; set; }

        // Properties
        public GaltaZoUser CurrentUser { get; set; }

        /// <summary>
        /// Selections start as new empty objects rather than null, and a reset replaces them the
        /// same way.
        /// </summary>
        public GaltaZoEquipment SelectedEquipment { get; set; }
        public GaltaZoJob SelectedJob { get; set; }
        public GaltaZoAndonCall SelectedAndon { get; set; }


        /// <summary>
        /// The stored controllers are not cleared by InitializeVariables, so they outlive a reset.
        /// </summary>
        public ListJobsController TempListJobsController { get; set; }
        public ListEquipmentController TempListEquipmentController { get; set; }

        /// <summary>
        /// Jobs and QueuedJobs hold the same element type but are separate collections; nothing
        /// here moves items between them.
        /// </summary>
        public ObservableCollection<GaltaZoJob> Jobs { get; set; }
        public ObservableCollection<GaltaZoJob> QueuedJobs { get; set; }
        public ObservableCollection<GaltaZoEquipment> Equipment { get; set; }
        public ObservableCollection<GaltaZoAndonCall> Andons { get; set; }
        public ObservableCollection<GaltaZoAndonCall> AndonQueue { get; set; }
        public ObservableCollection<GaltaZoUser> Users { get; set; }
        public ObservableCollection<GaltaZoTeam> Teams { get; set; }
        /// <summary>
        /// Types, FaultReasonObjects and the organisation lists are plain Lists, so they raise no
        /// change notifications.
        /// </summary>
        public List<GaltaZoType> Types { get; set; }
        public ObservableCollection<GaltaZoFault> Faults { get; set; }
        public List<GaltaZoFaultReason> FaultReasonObjects { get; set; }
        public ObservableCollection<GaltaZoWorkTime> Worktimes { get; set; }
        public ObservableCollection<GaltaZoMaterial> Materials { get; set; }
        public ObservableCollection<GaltaZoExpense> Expenses { get; set; }
        public ObservableCollection<GaltaZoPartSupplier> PartSuppliers { get; set; }

        public ObservableCollection<string> Currencies { get; set; }
        /// <summary>
        /// Each name list and its Id list are separate collections; nothing in this class keeps
        /// their counts or order in step.
        /// </summary>
        public ObservableCollection<string> JobTypes { get; set; }
        public ObservableCollection<string> JobSuppliers { get; set; }
        public ObservableCollection<string> JobTypeIds { get; set; }
        public List<GaltaZoOrganisation> AssetOrganisations { get; set; }
        public List<GaltaZoOrganisation> LeveledAssetOrganisations { get; set; }
        public List<GaltaZoOrganisation> JobOrganisations { get; set; }
        public List<GaltaZoOrganisation> JobCustomerOrganisations { get; set; }
        public List<GaltaZoOrganisation> LeveledJobOrganisations { get; set; }
        public List<GaltaZoOrganisation> NewJobAssetOrganisations { get; set; }
        public List<GaltaZoOrganisation> LeveledNewJobAssetOrganisations { get; set; }
        public ObservableCollection<string> JobPriorities { get; set; }
        public ObservableCollection<string> JobPriorityIds { get; set; }

        public ObservableCollection<string> WorkTimeTypes { set; get; }
        public ObservableCollection<string> WorkTimeTypeIds { set; get; }

        public ObservableCollection<string> ExpenseTypes { set; get; }
        public ObservableCollection<string> ExpenseTypeIds { set; get; }

        public ObservableCollection<string> UnitTypes { set; get; }
        public ObservableCollection<string> UnitTypeIds { set; get; }

        public ObservableCollection<string> FaultGroups { get; set; }
        public ObservableCollection<string> FaultTypes { get; set; }
        public ObservableCollection<string> FaultLocations { get; set; }
        public ObservableCollection<string> FaultReasons { get; set; }
        public ObservableCollection<string> FaultConsequences { get; set; }
        public ObservableCollection<string> FaultGroupIds { get; set; }
        public ObservableCollection<string> FaultTypeIds { get; set; }
        public ObservableCollection<string> FaultLocationIds { get; set; }
        public ObservableCollection<string> FaultReasonIds { get; set; }
        public ObservableCollection<string> FaultConsequenceIds { get; set; }

        /// <summary>
        /// FileUrIs is not assigned in InitializeVariables, so it stays null until set and keeps
        /// its contents across a reset.
        /// </summary>
        public ObservableCollection<string> FileUrIs { get; set; }

        /// <summary>
        /// Like FileUrIs, this is left null at construction and is not touched by a reset.
        /// </summary>
        public List<GaltaZoMeasurement.MeasurementType> MeasurementTypes { get; set; }

        /// <summary>
        /// Resets every collection and selection to a new empty object, so bindings to the old
        /// collection instances stop seeing updates and must be rebound. The login flags are left
        /// untouched.
        /// </summary>
        public void InitializeVariables()
        {
            // Replacing the user also discards the password that the login stored on the previous
            // CurrentUser.
            CurrentUser = new GaltaZoUser();
            SelectedAndon = new GaltaZoAndonCall();
            SelectedEquipment = new GaltaZoEquipment();
            SelectedJob = new GaltaZoJob();
            Jobs = new ObservableCollection<GaltaZoJob>();
            QueuedJobs = new ObservableCollection<GaltaZoJob>();
            Equipment = new ObservableCollection<GaltaZoEquipment>();
            Andons = new ObservableCollection<GaltaZoAndonCall>();
            AndonQueue = new ObservableCollection<GaltaZoAndonCall>();
            Users = new ObservableCollection<GaltaZoUser>();
            Teams = new ObservableCollection<GaltaZoTeam>();
            // Types is a plain List like the organisation lists below, so views bound to it are
            // not told when it changes.
            Types = new List<GaltaZoType>();
            Faults = new ObservableCollection<GaltaZoFault>();
            FaultReasonObjects = new List<GaltaZoFaultReason>();
            Worktimes = new ObservableCollection<GaltaZoWorkTime>();
            Expenses = new ObservableCollection<GaltaZoExpense>();
            Materials = new ObservableCollection<GaltaZoMaterial>();
            PartSuppliers = new ObservableCollection<GaltaZoPartSupplier>();
            Currencies = new ObservableCollection<string>();
            JobTypes = new ObservableCollection<string>();
            JobTypeIds = new ObservableCollection<string>();
            JobSuppliers = new ObservableCollection<string>();
            JobPriorities = new ObservableCollection<string>();
            JobPriorityIds = new ObservableCollection<string>();
            LeveledNewJobAssetOrganisations = new List<GaltaZoOrganisation>();
            LeveledAssetOrganisations = new List<GaltaZoOrganisation>();
            LeveledJobOrganisations = new List<GaltaZoOrganisation>();
            JobCustomerOrganisations = new List<GaltaZoOrganisation>();
            AssetOrganisations = new List<GaltaZoOrganisation>();
            JobOrganisations = new List<GaltaZoOrganisation>();
            NewJobAssetOrganisations = new List<GaltaZoOrganisation>();
            WorkTimeTypes = new ObservableCollection<string>();
            WorkTimeTypeIds = new ObservableCollection<string>();
            ExpenseTypes = new ObservableCollection<string>();
            ExpenseTypeIds = new ObservableCollection<string>();
            UnitTypes = new ObservableCollection<string>();
            UnitTypeIds = new ObservableCollection<string>();
            FaultGroups = new ObservableCollection<string>();
            FaultTypes = new ObservableCollection<string>();
            FaultLocations = new ObservableCollection<string>();
            FaultReasons = new ObservableCollection<string>();
            FaultConsequences = new ObservableCollection<string>();
            FaultGroupIds = new ObservableCollection<string>();
            FaultTypeIds = new ObservableCollection<string>();
            FaultLocationIds = new ObservableCollection<string>();
            FaultReasonIds = new ObservableCollection<string>();
            FaultConsequenceIds = new ObservableCollection<string>();
            MessageContent = "";
            MessageSender = "";
            // This is the only loaded flag reset here.
            HasLoadedData = false;
            // Clearing this drops the session cookies, so requests made after a reset carry no
            // login until the next successful login.
            Cookies = new CookieCollection();

        }

        /// <summary>
        /// A CookieCollection shared by all requests; BackendManager adds it into each request's
        /// own container.
        /// </summary>
        public CookieCollection Cookies;

        // Helper methods
        public GaltaZoEquipment GetEquipment(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside Equipment.
            return Equipment[index];
        }

        /// <summary>
        /// Returns the first equipment whose Id matches, or a new empty GaltaZoEquipment when none
        /// matches, so callers never receive null.
        /// </summary>
        public GaltaZoEquipment GetEquipmentById(string id)
        {
            try
            {
                // Wrapped in try so that an exception while scanning, such as the collection
                // changing mid-enumeration, falls back to the empty object.
                foreach (GaltaZoEquipment e in Equipment.Where(e => e.Id == id))
                {
                    // Returning inside the loop stops at the first match, so with duplicate Ids
                    // the earliest item in Equipment wins.
                    return e;
                }
            }
            catch
            {
            }

            // A fresh instance is built on each miss and is not added to Equipment, so changes
            // made to it are not kept.
            return new GaltaZoEquipment();
        }

        /// <summary>
        /// Returns -1 when no item matches; unlike GetEquipmentById this has no try block, so an
        /// exception during the scan propagates.
        /// </summary>
        public int GetEquipmentIndexById(string id)
        {
            // String == compares by value and accepts null, so a null id matches items whose Id is
            // null.
            foreach (GaltaZoEquipment e in Equipment.Where(e => e.Id == id))
            {
                // IndexOf scans Equipment again from the start, so a hit costs two passes over the
                // collection.
                return Equipment.IndexOf(e);
            }

            // Callers should check for -1 before passing the result to GetEquipment, which throws
            // for it.
            return -1;
        }
    }
}
