/*
 * Ensures a current GaltenorEnvironment exists when running on a listed platform, by default only
 * the macOS and Windows editors. It picks the first stored user, or creates one when none exist
 * and canCreateUser allows it, and makes a new environment for that user current. An existing
 * environment is left untouched.
 */
using Galtenor.Engine;
using Galtenor.Engine.Account;
using Galtenor.Engine.Database;
using System;
using System.Linq;
using UnityEngine;

namespace Galtenor.Tools
{
    public class AutoUserLogger: MonoBehaviour
    {
        public bool canCreateUser = true;
        public RuntimePlatform[] supportPlatforms = new RuntimePlatform[] { RuntimePlatform.OSXEditor, RuntimePlatform.WindowsEditor };

        protected virtual void Awake()
        {
            // A null platform list means every platform is supported.
            var supports = supportPlatforms == null;
            if (!supports)
            {
                supports = supportPlatforms.Contains(Application.platform);
            }

            if (supports)
            {
                if (GaltenorEnvironment.Current == null)
                {
                    var allUsers = Database.GetAllUsers();
                    User user = null;

                    if (allUsers == null || allUsers.Length < 1)
                    {
                        if (canCreateUser)
                        {
                            user = Database.CreateNewUser();

                        }
                        else
                        {
                            // With no users and creation disallowed, this throws from Awake and
                            // leaves no environment.
                            throw new Exception("No any user && canCreateUser == false");
                        }
                    }
                    else
                    {
                        user = allUsers[0];
                    }
                    new GaltenorEnvironment(user).SetAsCurrent();
                    Debug.Log("Taking some user with name = " + user.Name);
                }
            }
            
        }
    }
}
