/*
 * Plain record of a team within an organisation, with every value a string, no behaviour and no
 * JSON attributes; the modifier is stored under the name ModifiedMy.
 */
namespace jalriRel.datamodel
{
    public class GaltaZoTeam
    {
        public string Id { get; set; }
        public string DomainId { get; set; }
        public string OrganisationId { get; set; }
        public string Name { get; set; }
        public string Active { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedMy { get; set; }
        public string OrganisationName { get; set; }
    }
}
