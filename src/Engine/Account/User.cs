/*
 * Describes a stored user row: id, name, tutorial flag, a serialised platform user and a random
 * local unique id. The id may be set only while it is still -1. That lets the parameterless
 * constructor leave it for a loader to assign once, while User(int) sets it and generates the
 * local id at once.
 */
using System;

using Debug = Galtenor.Engine.Log.GaltenorDebug;

namespace Galtenor.Engine.Account {
    [Table("users")]
    public class User {

        private VRPlatform.User platformUser;
        private int id = -1;
        private bool tutorialsEnabled = true;

        public User() {
            // needed for dynamic instance creation
        }

        public User(int id) {
            this.id = id;
            AssignLocalUniqueId();
        }

        [PrimaryKey]
        public int Id {
            get { return id; }
            set {
                if (id != -1)
                    throw new InvalidOperationException("can't redefine user id");
                id = value;
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// The platform user is stored through this string: reading serialises the current object,
        /// writing deserialises it, and null maps to null both ways.
        /// </summary>
        [Column("PlatformUser")]	// to avoid conflict with the property PlatformUser
        public string PlatformUserStr {
            get { return platformUser != null ? platformUser.Serialize() : null; }
            set { platformUser = value != null ? VRPlatform.User.Deserialize(value) : null; }
        }

        [Ignore]
        public VRPlatform.User PlatformUser {
            get { return platformUser; }
            set { platformUser = value; }
        }

        public byte[] LocalUniqueId { get; set; }

        public bool TutorialsEnabled {
            get { return tutorialsEnabled; }
            set { tutorialsEnabled = value; }
        }

        /// <summary>
        /// Fills LocalUniqueId with the 16 bytes of a new GUID, and throws if a non-empty id is
        /// already there.
        /// </summary>
        public void AssignLocalUniqueId() {
            if (LocalUniqueId == null || LocalUniqueId.Length <= 0) {
                LocalUniqueId = Guid.NewGuid().ToByteArray();
            } else {
                throw new InvalidOperationException();
            }
        }

        public bool PlatfromUserEquals(string id) {
            return platformUser != null && platformUser.ID.Equals(id);
        }
    }
}
