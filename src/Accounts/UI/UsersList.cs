/*
 * Builds a vertical list of login panels, one per stored user, inside a content rect and rebuilds
 * it whenever a user is created or deleted. ReadUsers destroys the existing panels, reloads all
 * users from the database, and stacks new panels from the top with 10-unit gaps and 10-unit side
 * margins. It then resizes the content so the whole list fits.
 */
using UnityEngine;
using UnityEngine.UI;
using Galtenor.Engine.Account;
using Galtenor.Engine.Database;

namespace Accounts.UI
{
    public class UsersList : MonoBehaviour
    {
        public RectTransform contentRect;

        public RectTransform userLoginPanelPrefab;

        private UserLoginPanel[] userPanels;

        public void CreateUser()
        {
            Database.CreateNewUser();
            ReadUsers();
        }

        public void ReadUsers()
        {
            if (userPanels != null)
            {
                foreach (var panel in userPanels)
                {
                    Destroy(panel.gameObject);
                }
            }

            var users = Database.GetAllUsers();

            // With no users the content collapses to zero height and userPanels is cleared.
            if (users == null || users.Length < 1)
            {
                userPanels = null;
                contentRect.SetHeight(0f);
                return;
            }

            userPanels = new UserLoginPanel[users.Length];

            // Every panel uses the prefab's height; only its width is stretched to the content.
            var size = userLoginPanelPrefab.GetSize();
            var height = size.y;
            var y = 0f;
            for (int i = 0; i < users.Length; i++)
            {
                var rectTransform = Instantiate(userLoginPanelPrefab);
                var userPanel = userPanels[i] = rectTransform.GetComponent<UserLoginPanel>();
                userPanel.Init(users[i], OnUserDeleted);
                rectTransform.SetParent(contentRect);
                rectTransform.localScale = Vector3.one;
                // The top-left pivot and anchors make the negative y offsets stack the panels
                // downward from the top edge.
                rectTransform.SetPivotAndAnchors(new Vector2(0, 1));
                rectTransform.anchoredPosition = new Vector2(10f, y);
                rectTransform.SetSize(new Vector2(contentRect.GetSize().x - 20f, height));
                // With a height of 50, the panels sit at y 0, -60, -120 and so on.
                y -= height + 10f;
            }

            // For 3 users of height 50, the content height is 3*50 + 10*2 = 170, so there is no
            // gap after the last panel.
            contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, users.Length * height + 10f * (users.Length - 1));
        }

        private void OnUserDeleted(User obj)
        {
            foreach (var panel in userPanels)
            {
                Destroy(panel.gameObject);
            }
            ReadUsers();
        }

        private void Start()
        {
            ReadUsers();
        }
    }
}
