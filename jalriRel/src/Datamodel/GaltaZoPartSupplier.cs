/*
 * Plain record of a part supplier organisation, with every field a string and no behaviour. The
 * file has no JSON attributes, so any mapping from serialized keys has to rely on these property
 * names themselves.
 */
namespace jalriRel.datamodel
{
    public class GaltaZoPartSupplier
    {
        public string Id { get; set; }
        public string DomainId { get; set; }
        public string Level { get; set; }
        public string Name { get; set; }
        public string ParentOrganisationId { get; set; }
        public string OrganisationTypeId { get; set; }
        /// <summary>
        /// Active and ShowInSupplierDd are strings, not booleans, so callers test them by comparing
        /// text.
        /// </summary>
        public string Active { get; set; }
        public string ShowInSupplierDd { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// Contact details are free text; nothing here checks the email or mobile format.
        /// </summary>
        public string ContactPerson { get; set; }
        public string ContactEmail { get; set; }
        public string ContactMobile { get; set; }
        public string RespPersonId { get; set; }
        public string Image { get; set; }
        public string RespOrgId { get; set; }
        public string LocationId { get; set; }
        public string Location { get; set; }
        public string ParentOrganisationName { get; set; }
        public string OrgTypeName { get; set; }
        public string RespPersonName { get; set; }
    }
}
