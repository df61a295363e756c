using System.Linq;
using TELREVIO.Manager.Entities;

namespace TELREVIO.Manager.DataModel
{
    /// <summary>
    /// Looks up the hardware platforms of the catalogue.
    /// </summary>
    public class DatabaseOperation
    {
        private static readonly DatabaseOperation instance = new DatabaseOperation();

        private DatabaseOperation()
        {
        }

        public static DatabaseOperation GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The platform with this id, or null when the catalogue has none.
        /// </summary>
        public Platform GetPlatform(byte platformId)
        {
            return Catalog.Platforms.FirstOrDefault(p => p.PlatformId == platformId);
        }
    }
}
