/*
 * Grants one user one module, storing both the module id and its name.
 */
namespace BRILEVIO.Models
{    
    public class UserPrivileges
    {
        public int Id { get; set; }
        public string ModuleName { get; set; }
        public int ModuleId { get; set; }
        public int UserId { get; set; }
    }
}
