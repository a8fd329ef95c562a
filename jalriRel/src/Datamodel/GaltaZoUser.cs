/*
 * Models a signed-in user and the access-control lists the JSON sends with it. Three JSON keys,
 * userId, user_id and users_id, all write the single UserId value, and the two alias setters
 * ignore null, so an absent or null alias cannot wipe an id already read. GetModuleActiveByParam
 * answers whether a module, given as one of the ModuleParam texts, is switched on by scanning
 * AclMod. The module and functionality entries share the same eleven JSON fields, while the Sam
 * entries hold only a parameter id and a name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace jalriRel.datamodel
{
    /// <summary>
    /// One module-level permission row; Active is text, and GetModuleActiveByParam treats only "1"
    /// as on.
    /// </summary>
    public class AccessControlListModule
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("domain_id")]
        public string DomainId { get; set; }

        [JsonProperty("module")]
        public string Module { get; set; }

        [JsonProperty("functionality")]
        public string Functionality { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("active")]
        public string Active { get; set; }

        [JsonProperty("created")]
        public string Created { get; set; }

        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }

        [JsonProperty("modified")]
        public string Modified { get; set; }

        [JsonProperty("modified_by")]
        public string ModifiedBy { get; set; }
    };

    /// <summary>
    /// Pairs a parameter id with a name; nothing in this file reads these entries.
    /// </summary>
    public class AccessControlListSam
    {
        [JsonProperty("param_id")]
        public string ParamId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    };

    /// <summary>
    /// Same fields as the module row, kept as a separate type for the Acl_func list.
    /// </summary>
    public class AccessControlListFunctionality
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("domain_id")]
        public string DomainId { get; set; }

        [JsonProperty("module")]
        public string Module { get; set; }

        [JsonProperty("functionality")]
        public string Functionality { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("active")]
        public string Active { get; set; }

        [JsonProperty("created")]
        public string Created { get; set; }

        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }

        [JsonProperty("modified")]
        public string Modified { get; set; }

        [JsonProperty("modified_by")]
        public string ModifiedBy { get; set; }
    };

    public class GaltaZoUser
    {
        /// <summary>
        /// Module parameter texts of the kind GetModuleActiveByParam matches against each AclMod
        /// entry's Module by exact string equality.
        /// </summary>
        public const string ModuleParamAndon = "67";
        public const string ModuleParamJobs = "68";
        public const string ModuleParamEquipment = "69";

        /// <summary>
        /// UserId is the one stored id, and this setter accepts null, so "userId": null in the JSON
        /// does clear it.
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// Alias for the user_id key: reading returns UserId, and writing null is ignored.
        /// Newtonsoft applies keys in document order, so {"userId":"5","user_id":"7"} leaves "7",
        /// and serializing writes the same id under all three keys.
        /// </summary>
        [JsonProperty("user_id")]
        public string user_id
        {
            get { return UserId; }
            set
            {
                if (value != null)
                {
                    UserId = value;
                }
            }
        }

        /// <summary>
        /// Same alias rule for users_id: with {"users_id":"3","user_id":null} the null is skipped
        /// and UserId stays "3".
        /// </summary>
        [JsonProperty("users_id")]        
        public string UserIdentifier
        {
            get { return UserId; }
            set
            {
                if (value != null)
                {
                    UserId = value;
                }
            }
        }

        [JsonProperty("userName")]        
        public string UserName { get; set; }

        [JsonProperty("role_role")]
        public string RoleRole { get; set; }

        public string Password { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("organisationId")]
        public string OrganisationId { get; set; }

        [JsonProperty("userDomain")]
        public string UserDomain { get; set; }

        [JsonProperty("heatmapId")]
        public string HeatmapId { get; set; }

        [JsonProperty("lang")]
        public string Lang { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("skillCategory")]        
        public string SkillCategory { get; set; }

        [JsonProperty("initials")]
        public string Initials { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("selectedNodeId")]
        public string SelectedNodeId { get; set; }

        [JsonProperty("selectedNodeType")]
        public string SelectedNodeType { get; set; }

        [JsonProperty("password_expired")]
        public string PasswordExpired { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        /// <summary>
        /// These lists are null unless the JSON or the full constructor supplies them;
        /// GetModuleActiveByParam guards only AclMod against null.
        /// </summary>
        [JsonProperty("Acl_mod")]
        public List<AccessControlListModule> AclMod { get; set; }

        [JsonProperty("Acl_func")]
        public List<AccessControlListFunctionality> AclFunc { get; set; }

        [JsonProperty("Acl_sam")]
        public List<AccessControlListSam> AclSam { get; set; }

        [JsonProperty("Andon_frc_flt_rpt")]
        public string AndonFrcFltRpt { get; set; }

        [JsonProperty("lat")]
        public string Lat { get; set; }

        [JsonProperty("lng")]
        public string Lng { get; set; }

        [JsonProperty("tree_id")]
        public string TreeId { get; set; }

        /// <summary>
        /// Teams has no JSON name attribute, and only the parameterless constructor creates it, so
        /// a user built with the full constructor has Teams null.
        /// </summary>
        public List<GaltaZoTeam> Teams { get; set; }

        public GaltaZoUser()
        {
            Teams = new List<GaltaZoTeam>();
        }

        /// <summary>
        /// Copies each argument as given, with no checks; RoleRole, Text, SelectedNodeId,
        /// SelectedNodeType, PasswordExpired, Lat, Lng, TreeId and Teams keep their defaults.
        /// </summary>
        public GaltaZoUser(string userId, string userName, string password, string role, string organisationId, string domain, string heatmapId, string language, string email, string skillCategory, string initials, string firstName, string lastName, string mobile, List<AccessControlListModule> aclMod, List<AccessControlListFunctionality> aclFunc, List<AccessControlListSam> aclSam, string andonFrcFltRpt)
        {
            UserId = userId;
            UserName = userName;
            Password = password;
            Role = role;
            OrganisationId = organisationId;
            UserDomain = domain;
            HeatmapId = heatmapId;
            Lang = language;
            Email = email;
            SkillCategory = skillCategory;
            Initials = initials;
            FirstName = firstName;
            LastName = lastName;
            Mobile = mobile;
            AclMod = aclMod;
            AclFunc = aclFunc;
            AclSam = aclSam;
            AndonFrcFltRpt = andonFrcFltRpt;
        }

        /// <summary>
        /// Joins the identity fields into one line, with null fields appearing as empty text.
        /// Because it is declared without override, it runs only when called through a
        /// GaltaZoUser-typed reference.
        /// </summary>
        public string ToString()
        {
            return "userId: " + UserId + " userName: " + UserName + " password: " + Password + " role: " + Role + " organisationid: " + OrganisationId + " domain: " + UserDomain + " heatMapId: " + HeatmapId + " language: " + Lang + " email: + " + Email + " skillCategory: + " + SkillCategory + " intials: " + Initials + " firstName: " + FirstName + " lastname: + " + LastName + " mobile: " + Mobile + " Acl_mod: + " + AclMod;
        }

        /// <summary>
        /// Returns false when AclMod is null; otherwise the first entry whose Module equals param
        /// decides, giving true only if its Active is "1". Later duplicates are never seen: for
        /// [{Module "68", Active "0"}, {Module "68", Active "1"}] and param "68", the answer is
        /// false. The ?. checks skip null entries unless param is itself null, in which case a null
        /// entry matches and yields false.
        /// </summary>
        public bool GetModuleActiveByParam(string param)
        {
            if (AclMod == null)
            {
                return false;
            }
            foreach (var acl in AclMod)
            {
                if (acl?.Module == param)
                {
                    if (acl?.Active == "1")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }
    }
}
