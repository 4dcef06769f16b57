/*
 * Loads and saves a player's persistent profile. Named child nodes ("campaigns", "tutorial",
 * "message", "inventory", "highscore") are dispatched to the matching application-wide managers.
 * The last login e-mail and token are kept here in a "login" node. Load skips any section that is
 * absent, while Save always writes every section.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Help;
using GalsaNia.BW.Game.Core.News;

namespace GalsaNia.BW.Game.Core.Profiles
{
    public class PlayerProfile
    {
        public string LastEmail;
        public string LastLoginToken;

        internal void Load(IGraphSerializer rootNode)
        {
            // A missing section leaves that manager's current state untouched rather than
            // resetting it.
            var campaigns = rootNode.GetChildNode("campaigns");
            if (campaigns != null)
            {
                GameApplication.Instance.CampaignManager.Load(campaigns);
            }

            var tutorial = rootNode.GetChildNode("tutorial");
            if (tutorial != null)
            {
                GameApplication.Instance.HelpManager.Load(tutorial);
            }

            var message = rootNode.GetChildNode("message");
            if (message != null)
            {
                GameApplication.Instance.News.Load(message);
            }

            var inventory = rootNode.GetChildNode("inventory");
            if (inventory != null)
            {
                GameApplication.Instance.InventoryManager.Load(inventory);
            }

            var highscore = rootNode.GetChildNode("highscore");
            if (highscore != null)
            {
                GameApplication.Instance.HighScoreManager.Load(highscore);
            }

            // Without a login node both fields keep their previous values; with one, each missing
            // attribute sets its field to null.
            var login = rootNode.GetChildNode("login");

            if (login != null)
            {
                if (login.HasAttribute("email"))
                {
                    this.LastEmail = login.GetAttribute("email");
                }
                else
                {
                    this.LastEmail = null;
                }

                if (login.HasAttribute("token"))
                {
                    this.LastLoginToken = login.GetAttribute("token");
                }
                else
                {
                    this.LastLoginToken = null;
                }
            }
        }

        internal void Save(IGraphSerializer rootNode)
        {
            var campaigns = rootNode.CreateChildNode("campaigns");
            GameApplication.Instance.CampaignManager.Save(campaigns);

            var tutorial = rootNode.CreateChildNode("tutorial");
            GameApplication.Instance.HelpManager.Save(tutorial);

            var message = rootNode.CreateChildNode("message");
            GameApplication.Instance.News.Save(message);

            var inventory = rootNode.CreateChildNode("inventory");
            GameApplication.Instance.InventoryManager.Save(inventory);

            var highscore = rootNode.CreateChildNode("highscore");
            GameApplication.Instance.HighScoreManager.Save(highscore);

            // The login node is written even when both values are empty, so a later Load finds it
            // and sets both fields to null.
            var login = rootNode.CreateChildNode("login");

            // Null and empty strings are both omitted, so an empty e-mail comes back as null after
            // a reload.
            if (!string.IsNullOrEmpty(this.LastEmail))
            {
                login.SetAttribute("email", this.LastEmail);
            }

            if (!string.IsNullOrEmpty(this.LastLoginToken))
            {
                login.SetAttribute("token", this.LastLoginToken);
            }
        }
    }
}
