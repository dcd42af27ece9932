/*
 * Plain carrier of a contractor's ID, name and two boolean flags.
 */
namespace WeltaVex.Contractor.Users
{
    public class UserToContractorInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public bool IsChecked { get; set; }
        public bool AuthorizedIngroup { get; set; }
    }
}
