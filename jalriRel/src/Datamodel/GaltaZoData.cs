/*
 * Holds the shared client-side state: the loaded jobs, queued jobs and equipment with their
 * loading flags, the current selections, raw lookup strings and many observable lists that feed
 * pickers. The constructor and InitializeVariables both give every list except FileUrIs a new
 * empty ObservableCollection and set the two message strings to empty, so callers can add items
 * without null checks. InitializeVariables replaces the collections rather than clearing them, and
 * this class raises no change events of its own, so anything still bound to the old instances
 * keeps showing their contents until it rebinds. Three lookup methods find equipment in MEquipment
 * by position or by Id.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;

namespace jalriRel.datamodel
{
    public class GaltaZoData
    {
        public ObservableCollection<GaltaZoJob> MJobs { get; set; } //wanted jobs

        /// <summary>
        /// The loading and loaded flags are stored here for callers; this class never sets them,
        /// and InitializeVariables leaves them as they were.
        /// </summary>
        public bool IsLoadingJobs { get; set; }

        public bool HasLoadedJobs { get; set; }

        public ObservableCollection<GaltaZoJob> MQueuedJobs { get; set; } //queued jobs

        public bool IsLoadingQueuedJobs { get; set; }

        public bool HasLoadedQueuedJobs { get; set; }

        public ObservableCollection<GaltaZoEquipment> MEquipment { get; set; }

        public bool IsLoadingEquipment { get; set; }

        public bool HasLoadedEquipment { get; set; }

        /// <summary>
        /// These selections hold references to items chosen by callers. InitializeVariables does
        /// not clear them, so after a reset they can point at objects that are no longer in the new
        /// lists.
        /// </summary>
        public GaltaZoEquipment SelectedEquipment { get; set; }

        public GaltaZoJob SelectedJob { get; set; }

        public GaltaZoAndonCall SelectedAndon { get; set; }
        //job add

        public String MTypeData { get; set; }

        /// <summary>
        /// Like MTypeData above, these strings are only stored here; nothing in this class parses
        /// them into the typed lists below, and InitializeVariables leaves them unchanged.
        /// </summary>
        public String MFaultData { get; set; }

        public String MTeamData { get; set; }

        public String MUsersData { get; set; }
       
        public String MMaterialsData { get; set; }

        public String MExpensesData { get; set; }

        public String MWorkTimeData { get; set; }

        /// <summary>
        /// The two message fields start as empty strings rather than null, in both setup paths.
        /// </summary>
        public String MMessageSender { get; set; }

        public String MMessageContent { get; set; }

        /// <summary>
        /// Only stored here; InitializeVariables does not reset it even though it replaces the
        /// lists the types fill.
        /// </summary>
        public bool IsTypesLoaded { get; set; }

       /// <summary>
       /// Each of these lists starts empty and is replaced, not cleared, by InitializeVariables.
       /// </summary>
       public ObservableCollection<GaltaZoUser> Users { get; set; }

       public ObservableCollection<GaltaZoTeam> Teams { get; set; }

       public ObservableCollection<GaltaZoFault> Faults { get; set; }

       public ObservableCollection<GaltaZoWorkTime> Worktimes { get; set; }

       public ObservableCollection<GaltaZoMaterial> Materials { get; set; }

       public ObservableCollection<GaltaZoExpense> Expenses { get; set; }

       public ObservableCollection<GaltaZoPartSupplier> PartSuppliers { get; set; }

       public ObservableCollection<String> Currencies { get; set; }

       public ObservableCollection<String> JobTypes { get; set; }

       public ObservableCollection<String> JobSuppliers { get; set; }

       public ObservableCollection<String> JobTypeIds { get; set; }

       public ObservableCollection<String> JobPriorities { get; set; }

       public ObservableCollection<String> JobPriorityIds { get; set; }

       public ObservableCollection<String> WorkTimeTypes { get; set; }

       public ObservableCollection<String> WorkTimeTypeIds { get; set; }

       public ObservableCollection<String> ExpenseTypes { get; set; }

       public ObservableCollection<String> ExpenseTypeIds { get; set; }

       public ObservableCollection<String> UnitTypes { get; set; }

       public ObservableCollection<String> UnitTypeIds { get; set; }

       public ObservableCollection<String> ExtOrgTypes { get; set; }

       public ObservableCollection<String> FaultGroups { get; set; }

       public ObservableCollection<String> FaultTypes { get; set; }

       public ObservableCollection<String> FaultLocations { get; set; }

       public ObservableCollection<String> FaultReasons { get; set; }

       public ObservableCollection<String> FaultConsequences { get; set; }

       public ObservableCollection<String> FaultGroupIds { get; set; }

       public ObservableCollection<String> FaultTypeIds { get; set; }

       public ObservableCollection<String> FaultLocationIds { get; set; }

       public ObservableCollection<String> FaultReasonIds { get; set; }

       public ObservableCollection<String> FaultConsequenceIds { get; set; }

       /// <summary>
       /// Neither setup path creates this list, so it stays null until a caller assigns it.
       /// </summary>
       public ObservableCollection<String> FileUrIs { get; set; }

        /// <summary>
        /// Resets the lists for reuse by assigning fresh empty collections and blanking the message
        /// strings. It repeats the constructor's body, so a list added to one must be added to the
        /// other as well.
        /// </summary>
        public void InitializeVariables()
        {
            MJobs = new ObservableCollection<GaltaZoJob>();
            MQueuedJobs = new ObservableCollection<GaltaZoJob>();
            MEquipment = new ObservableCollection<GaltaZoEquipment>();
            Users = new ObservableCollection<GaltaZoUser>();
            Teams = new ObservableCollection<GaltaZoTeam>();
            Faults = new ObservableCollection<GaltaZoFault>();
            Worktimes = new ObservableCollection<GaltaZoWorkTime>();
            Expenses = new ObservableCollection<GaltaZoExpense>();
            Materials = new ObservableCollection<GaltaZoMaterial>();
            PartSuppliers = new ObservableCollection<GaltaZoPartSupplier>();
            Currencies = new ObservableCollection<String>();
            JobTypes = new ObservableCollection<String>();
            JobTypeIds = new ObservableCollection<String>();
            JobSuppliers = new ObservableCollection<String>();
            JobPriorities = new ObservableCollection<String>();
            JobPriorityIds = new ObservableCollection<String>();
            WorkTimeTypes = new ObservableCollection<String>();
            WorkTimeTypeIds = new ObservableCollection<String>();
            ExpenseTypes = new ObservableCollection<String>();
            ExpenseTypeIds = new ObservableCollection<String>();
            UnitTypes = new ObservableCollection<String>();
            UnitTypeIds = new ObservableCollection<String>();
            ExtOrgTypes = new ObservableCollection<String>();
            FaultGroups = new ObservableCollection<String>();
            FaultTypes = new ObservableCollection<String>();
            FaultLocations = new ObservableCollection<String>();
            FaultReasons = new ObservableCollection<String>();
            FaultConsequences = new ObservableCollection<String>();
            FaultGroupIds = new ObservableCollection<String>();
            FaultTypeIds = new ObservableCollection<String>();
            FaultLocationIds = new ObservableCollection<String>();
            FaultReasonIds = new ObservableCollection<String>();
            FaultConsequenceIds = new ObservableCollection<String>();
            MMessageContent = ""; 
            MMessageSender = "";
        }

        /// <summary>
        /// Runs the same setup as InitializeVariables, so a new instance and a reset instance start
        /// with the same empty lists and the same null FileUrIs.
        /// </summary>
        public GaltaZoData()
        {
            MJobs = new ObservableCollection<GaltaZoJob>();
            MQueuedJobs = new ObservableCollection<GaltaZoJob>();
            MEquipment = new ObservableCollection<GaltaZoEquipment>();
            Users = new ObservableCollection<GaltaZoUser>();
            Teams = new ObservableCollection<GaltaZoTeam>();
            Faults = new ObservableCollection<GaltaZoFault>();
            Worktimes = new ObservableCollection<GaltaZoWorkTime>();
            Expenses = new ObservableCollection<GaltaZoExpense>();
            Materials = new ObservableCollection<GaltaZoMaterial>();
            PartSuppliers = new ObservableCollection<GaltaZoPartSupplier>();
            Currencies = new ObservableCollection<String>();
            JobTypes = new ObservableCollection<String>();
            JobTypeIds = new ObservableCollection<String>();
            JobSuppliers = new ObservableCollection<String>();
            JobPriorities = new ObservableCollection<String>();
            JobPriorityIds = new ObservableCollection<String>();
            WorkTimeTypes = new ObservableCollection<String>();
            WorkTimeTypeIds = new ObservableCollection<String>();
            ExpenseTypes = new ObservableCollection<String>();
            ExpenseTypeIds = new ObservableCollection<String>();
            UnitTypes = new ObservableCollection<String>();
            UnitTypeIds = new ObservableCollection<String>();
            ExtOrgTypes = new ObservableCollection<String>();
            FaultGroups = new ObservableCollection<String>();
            FaultTypes = new ObservableCollection<String>();
            FaultLocations = new ObservableCollection<String>();
            FaultReasons = new ObservableCollection<String>();
            FaultConsequences = new ObservableCollection<String>();
            FaultGroupIds = new ObservableCollection<String>();
            FaultTypeIds = new ObservableCollection<String>();
            FaultLocationIds = new ObservableCollection<String>();
            FaultReasonIds = new ObservableCollection<String>();
            FaultConsequenceIds = new ObservableCollection<String>();
            MMessageContent = "";
            MMessageSender = "";
        }

        /// <summary>
        /// Direct positional access; an index below 0 or at or beyond MEquipment.Count throws
        /// ArgumentOutOfRangeException instead of returning null.
        /// </summary>
        public GaltaZoEquipment GetEquipment(int index)
        {
            return MEquipment[index];
        }

        /// <summary>
        /// Scans in list order and returns the first item whose Id is equal to id under an exact,
        /// case-sensitive string comparison, or null when none matches. With Ids "a" and "b", "b"
        /// returns the second item and "B" returns null.
        /// </summary>
        public GaltaZoEquipment GetEquipmentById(string id)
        {
            foreach (GaltaZoEquipment e in MEquipment)
            {
                if (e.Id == id)
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the position of the first equipment whose Id matches, or -1 when none does. For
        /// example, with Ids "a" and "b", the id "b" gives 1 and "c" gives -1. The -1 must be
        /// checked before passing the result to GetEquipment.
        /// </summary>
        public int GetEquipmentIndexById(string id)
        {
            foreach (GaltaZoEquipment e in MEquipment)
            {
                if (e.Id == id)
                {
                    // IndexOf searches the list a second time for the matched item to get its
                    // position.
                    return MEquipment.IndexOf(e);
                }
            }
            return -1;
        }
    }
}
