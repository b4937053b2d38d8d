/*
 * Entity Framework entity for a pick-list template with three int settings for each weekday and
 * the schedules that use the template. Field names are spelled as their database columns, so they
 * must stay unchanged.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    /// <summary>
    /// A pick-list template. The day and afternoon fields are int flags (1 = on); the *dagartillbaka
    /// fields count days back.
    /// </summary>
    public partial class MallarPlockListor
    {
        public MallarPlockListor()
        {
            // The collection starts empty so a new template never has a null PlockListorSchema;
            // loaded templates get theirs from Entity Framework.
            this.PlockListorSchema = new HashSet<PlockListorSchema>();
        }
    
        public int id { get; set; }
        public string mallnamn { get; set; }
        /// <summary>
        /// Each day of the week has one field in each of three groups: the day flag, the days-back
        /// count and the afternoon flag.
        /// </summary>
        public int mandag { get; set; }
        public int tisdag { get; set; }
        public int onsdag { get; set; }
        public int torsdag { get; set; }
        public int fredag { get; set; }
        public int lordag { get; set; }
        public int sondag { get; set; }
        public int mandagdagartillbaka { get; set; }
        public int tisdagdagartillbaka { get; set; }
        public int onsdagdagattillbaka { get; set; }
        public int torsdagdagartillbaka { get; set; }
        public int fredagdagartillbaka { get; set; }
        public int lordagdagartillbaka { get; set; }
        public int sondagdagartillbaka { get; set; }
        public int mandageftermiddag { get; set; }
        public int tidageftermiddag { get; set; }
        public int onsdageftermiddag { get; set; }
        public int torsdaageftermiddag { get; set; }
        public int fredageftermiddag { get; set; }
        public int lordageftermiddag { get; set; }
        public int sondageftermiddag { get; set; }
    
        /// <summary>
        /// The property is virtual so Entity Framework proxies can load the schedules lazily.
        /// </summary>
        public virtual ICollection<PlockListorSchema> PlockListorSchema { get; set; }
    }
}
