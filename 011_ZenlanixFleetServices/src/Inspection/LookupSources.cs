/*
 * Names the list that Question.LookupSource points at; TeamUser, as value 0, is what a new
 * Question holds.
 */
namespace Zenlanix.Fleet.Services.Inspection
{
    public enum LookupSources
    {
        TeamUser,
        JobSite
    }
}
