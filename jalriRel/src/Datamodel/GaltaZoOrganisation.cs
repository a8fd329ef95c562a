using System;
using System.Collections.Generic;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.datamodel;
using Newtonsoft.Json;


using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Command;

namespace jalriRel.Datamodel
{
    /// <summary>
    /// This is an untility type which holds an associated Job list and 
    /// an Asset List for a single Organization object
    /// </summary>
    public class GaltaZoOrganisation
    {

        /// <summary>
        /// New organisations start shown, and the copy constructor carries over oldOrg's value.
        /// </summary>
        public bool Show { get; set; } = true;

        /// <summary>
        /// Starts with empty lists so Clear and list loops work without null checks. Json.NET uses
        /// this constructor when deserializing.
        /// </summary>
        public GaltaZoOrganisation()
        {
            Assets = new List<GaltaZoEquipment>();
            Jobs = new List<GaltaZoJob>();
        }

        /// <summary>
        /// Only Name is set here; every other property keeps its default.
        /// </summary>
        public GaltaZoOrganisation(string name)
        {
            Name = name;
            Assets = new List<GaltaZoEquipment>();
            Jobs = new List<GaltaZoJob>();

        }
        /// <summary>
        /// Empties the lists in place. Organisations that share these lists through the copy or
        /// three-list constructors are emptied too. Throws if a list was set to null.
        /// </summary>
        public void Clear()
        {
            Jobs.Clear();
            Assets.Clear();
        }
        /// <summary>
        /// Keeps the given lists by reference without copying, and null lists are stored as they
        /// are.
        /// </summary>
        public GaltaZoOrganisation(string name, List<GaltaZoEquipment> assets, List<GaltaZoJob> jobs)
        {
            Name = name;
            Assets = assets;
            Jobs = jobs;
        }

        /// <summary>
        /// A list of assets belonging to a specific organisation.
        /// </summary>
        /// <value>The assets.</value>
        public List<GaltaZoEquipment> Assets { get; set; }

        /// <summary>
        /// A list of Jobs belonging to a specific organisation
        /// </summary>
        /// <value>The jobs.</value>
        public List<GaltaZoJob> Jobs { get; set; }

        /// <summary>
        /// Gets or sets the parent org.
        /// </summary>
        /// <value>The parent org.</value>
        public GaltaZoOrganisation ParentOrg { get; set; }

        /// <summary>
        /// Gets or sets if node is expanded or not
        /// </summary>
        /// <value><c>true</c> if this instance is expanded; otherwise, <c>false</c>.</value>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [JsonProperty("id")]
        public String Id { get; set; }

        /// <summary>
        /// Gets or sets the domain identifier.
        /// </summary>
        /// <value>The domain identifier.</value>
        [JsonProperty("domain_id")]
        public String DomainId { get; set; }

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>The level.</value>
        [JsonProperty("level")]
        public String Level { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty("name")]
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the parent organization identifier.
        /// </summary>
        /// <value>The parent organization identifier.</value>
        [JsonProperty("parent_organisation_id")]
        public String ParentOrgId { get; set; }

        /// <summary>
        /// Gets or sets the active.
        /// </summary>
        /// <value>The active.</value>
        [JsonProperty("active")]
        public String Active { get; set; }

        /// <summary>
        /// Gets or sets the show in supplier dd.
        /// </summary>
        /// <value>The show in supplier dd.</value>
        [JsonProperty("show_in_supplier_dd")]
        public String ShowInSupplierDD { get; set; }

        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>The created.</value>
        [JsonProperty("created")]
        public String Created { get; set; }

        /// <summary>
        /// Gets or sets the modified.
        /// </summary>
        /// <value>The modified.</value>
        [JsonProperty("modified")]
        public String Modified { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>The created by.</value>
        [JsonProperty("created_by")]
        public String CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the modified by.
        /// </summary>
        /// <value>The modified by.</value>
        [JsonProperty("modified_by")]
        public String ModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets the contact person.
        /// </summary>
        /// <value>The contact person.</value>
        [JsonProperty("contact_person")]
        public String ContactPerson { get; set; }

        /// <summary>
        /// Gets or sets the contact email.
        /// </summary>
        /// <value>The contact email.</value>
        [JsonProperty("contact_email")]
        public String ContactEmail { get; set; }

        /// <summary>
        /// Gets or sets the contact mobile.
        /// </summary>
        /// <value>The contact mobile.</value>
        [JsonProperty("contact_mobile")]
        public String ContactMobile { get; set; }

        /// <summary>
        /// Gets or sets the resp person identifier.
        /// </summary>
        /// <value>The resp person identifier.</value>
        [JsonProperty("resp_person_id")]
        public String RespPersonId { get; set; }

        /// <summary>
        /// Gets or sets the images.
        /// </summary>
        /// <value>The images.</value>
        [JsonProperty("images")]
        public String Images { get; set; }

        /// <summary>
        /// Gets or sets the resp org identifier.
        /// </summary>
        /// <value>The resp org identifier.</value>
        [JsonProperty("resp_org_id")]
        public String RespOrgId { get; set; }

        /// <summary>
        /// Gets or sets the location identifier.
        /// </summary>
        /// <value>The location identifier.</value>
        [JsonProperty("location_id")]
        public String LocationId { get; set; }

        /// <summary>
        /// Gets or sets the name of the parent org.
        /// </summary>
        /// <value>The name of the parent org.</value>
        [JsonProperty("parent_organization_name")]
        public String ParentOrgName { get; set; }

        /// <summary>
        /// Gets or sets the name of the resp org.
        /// </summary>
        /// <value>The name of the resp org.</value>
        [JsonProperty("resp_org_name")]
        public String RespOrgName { get; set; }

        /// <summary>
        /// Gets or sets the name of the org type.
        /// </summary>
        /// <value>The name of the org type.</value>
        [JsonProperty("org_type_name")]
        public String OrgTypeName { get; set; }

        /// <summary>
        /// Gets or sets the name of the resp person.
        /// </summary>
        /// <value>The name of the resp person.</value>
        [JsonProperty("resp_person_name")]
        public String RespPersonName { get; set; }

        /// <summary>
        /// Gets or sets the type of the sub.
        /// </summary>
        /// <value>The type of the sub.</value>
        public String SubType { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public String Type { get; set; }

        /// <summary>
        /// Gets or sets the node type identifier.
        /// </summary>
        /// <value>The node type identifier.</value>
        public String NodeTypeId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this Node Organisation has loaded its nodes.
        /// </summary>
        /// <value><c>true</c> if has loaded nodes; otherwise, <c>false</c>.</value>
        public bool HasLoadedAssets { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this Node Organisation has loaded its jobs.
        /// </summary>
        /// <value><c>true</c> if has loaded jobs; otherwise, <c>false</c>.</value>
        public bool HasLoadedJobs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is open (i.e. does it represent a UI node which has been clicked)
        /// </summary>
        /// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is parent.
        /// </summary>
        /// <value><c>true</c> if this instance is parent; otherwise, <c>false</c>.</value>
        public bool IsParent { get; set; }

        /// <summary>
        /// Gets or sets the type of the parent org.
        /// </summary>
        /// <value>The type of the parent org.</value>
        public String ParentOrgType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is external.
        /// </summary>
        /// <value><c>true</c> if this instance is external; otherwise, <c>false</c>.</value>
        public Boolean IsExternal { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET binds it by its own property name.
        /// </summary>
        public bool HasChildren {get;set;}





        /// <summary>
        /// Shallow copy: Assets, Jobs and ParentOrg are the same objects as in oldOrg. Adding a job
        /// or calling Clear on either one therefore shows in both. Every property is copied by
        /// hand, so a newly added property must be added here too or copies lose it. A null oldOrg
        /// throws.
        /// </summary>
        public GaltaZoOrganisation(GaltaZoOrganisation oldOrg)

        {
            this.Assets = oldOrg.Assets;
            this.Jobs = oldOrg.Jobs;
            this.ParentOrg = oldOrg.ParentOrg;
            this.IsExpanded = oldOrg.IsExpanded;
            this.Id = oldOrg.Id;
            this.DomainId = oldOrg.DomainId;
            this.Level = oldOrg.Level;
            this.Name = oldOrg.Name;
            this.ParentOrgId = oldOrg.ParentOrgId;
            this.Active = oldOrg.Active;
            this.ShowInSupplierDD = oldOrg.ShowInSupplierDD;
            this.Created = oldOrg.Created;
            this.Modified = oldOrg.Modified;
            this.CreatedBy = oldOrg.CreatedBy;
            this.ModifiedBy = oldOrg.ModifiedBy;
            this.ContactPerson = oldOrg.ContactPerson;
            this.ContactEmail = oldOrg.ContactEmail;
            this.ContactMobile = oldOrg.ContactMobile;
            this.RespPersonId = oldOrg.RespPersonId;
            this.Images = oldOrg.Images;
            this.RespOrgId = oldOrg.RespOrgId;
            this.LocationId = oldOrg.LocationId;
            this.ParentOrgName = oldOrg.ParentOrgName;
            this.RespOrgName = oldOrg.RespOrgName;
            this.OrgTypeName = oldOrg.OrgTypeName;
            this.RespPersonName = oldOrg.RespPersonName;
            this.SubType = oldOrg.SubType;
            this.Type = oldOrg.Type;
            this.NodeTypeId = oldOrg.NodeTypeId;
            this.HasLoadedAssets = oldOrg.HasLoadedAssets;
            this.HasLoadedJobs = oldOrg.HasLoadedJobs;
            this.IsOpen = oldOrg.IsOpen;
            this.IsSelected = oldOrg.IsSelected;
            this.IsParent = oldOrg.IsParent;
            this.Show = oldOrg.Show;
            this.ParentOrgType = oldOrg.ParentOrgType;
            this.IsExternal = oldOrg.IsExternal;
            this.HasChildren = oldOrg.HasChildren;
        }
    }
}
