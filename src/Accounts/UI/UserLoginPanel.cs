/*
 * Binds one account user to a login panel: Init stores the user and a deletion callback and shows
 * the name in the input field. Login opens an environment for that user, writes back an edited
 * name, makes the environment current and loads the user menu level. Delete removes the user's
 * data and then reports the removal through the callback. Init must run before either action,
 * since both read the stored user.
 */
using UnityEngine;
using UnityEngine.UI;
using Galtenor.Engine;
using Galtenor.Engine.Database;
using Galtenor.Engine.Account;
using System;

namespace Accounts.UI
{
	/// <summary>
	/// Класс, отвечающий за работу с данными в виджете LoginPanel.
	/// Панель данных логина
	/// 
	/// </summary>
	public class UserLoginPanel : MonoBehaviour
	{ 
        #region Exposed API

		public int userId;

		public Galtenor.Engine.Account.User User
		{
			get { return user; }
		}

        public void Init(Galtenor.Engine.Account.User user, Action<Galtenor.Engine.Account.User> onUserDeleted)
        {
            this.onUserDeleted = onUserDeleted;
            this.user = user;
            nameField.text = user.Name;
        }

        public void Login()
        {
            // open database with account and metagames
            GaltenorEnvironment environment = new GaltenorEnvironment(user);
            // update user from account
            Account account = environment.Account;
            User dbUser = account.Database.User;
            // The name in the input field wins: the account's stored user is rewritten only when
            // the typed text differs from it.
            if (!dbUser.Name.Equals(nameField.text))
            {
                dbUser.Name = nameField.text;
                account.Database.User = dbUser;
            }
            // change current environment to this and load level
            environment.SetAsCurrent();
            GaltenorApplication.LoadLevel(Galtenor.Engine.GaltenorLevel.UserMenu);
        }

        public void Delete()
        {
            // A failed first removal is retried once after all open database instances are
            // force-closed. The retry's result is not checked, and the callback runs in either
            // case.
            if (!Database.RemoveUser(user, true))
            {
                Database.ForceCloseAllInstances();
                Database.RemoveUser(user, true);
            }
            if (onUserDeleted != null)
                onUserDeleted(user);
        }

      
		#endregion

		#region Unity Inspector      

		public InputField nameField;

		#endregion

		#region Private Data

        private User user;
        private Action<User> onUserDeleted;

		#endregion
	}
}
