using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The card codex and the enemy codex: two pages over the menu, opened from the main menu and
    /// closed by their back buttons (activating a page runs its OnEnable, which marks what was seen).
    /// A pressed entry opens its card prefab in the page's card holder; while it is open the back
    /// button is hidden.
    /// </summary>
    public static partial class MainMenuScene
    {
        static partial void AddCodex()
        {
            var cards = Page("CardCodex", "MainMenu/Cards", out var cardBack);
            var cardCodex = cards.gameObject.AddComponent<CardCodex>();
            // A button a card, in rows of five.
            var cardButtons = new CardCodexButton[Cards.References.Length];
            for (int i = 0; i < cardButtons.Length; i++)
            {
                int index = i;
                var button = Button($"CardEntry{i + 1}", cards, () => cardCodex.PressButton(index), x: -720 + 360 * (i % 5), y: 330 - 240 * (i / 5), width: 300, height: 240);
                var art = Ui<Image>("Art", button.transform, 0, 30, 160, 160);
                var label = Text("Label", button.transform, Cards.Enemies[i].NameLoc, 0, -95, 300, 50);
                cardButtons[i] = button.gameObject.AddComponent<CardCodexButton>();
                Set(cardButtons[i], "_text", label.GetComponent<Localize>());
                Set(cardButtons[i], "_images", new[] { button.GetComponent<Image>(), art });
                Set(cardButtons[i], "_button", button);
            }
            Set(cardCodex, "_buttons", cardButtons);
            Set(cardCodex, "_cardReferences", Cards.References);
            Set(cardCodex, "_cardParent", CardHolder(cards));
            Set(cardCodex, "_backButton", cardBack.gameObject);
            // The Target's and the Starfish's cards: World0's first levels bring them in without a card.
            Set(cardCodex, "_autoUnlocked", 2);
            Button("OpenCardCodexButton", MainMenu, () => cards.gameObject.SetActive(true), "MainMenu/Cards", -760, -300);

            // Four rows of six places, so the buttons past the enemies' data are hidden.
            var enemies = Page("EnemyCodex", "MainMenu/Enemies", out var enemyBack);
            var enemyCodex = enemies.gameObject.AddComponent<EnemyCodex>();
            var enemyButtons = new EnemyCodexButton[24];
            for (int i = 0; i < enemyButtons.Length; i++)
            {
                int index = i;
                var button = Button($"EnemyEntry{i + 1}", enemies, () => enemyCodex.PressButton(index), x: -800 + 320 * (i % 6), y: 330 - 240 * (i / 6), width: 280, height: 240);
                var image = Animate(button.GetComponent<Image>(), new Sprite[0]);
                var label = Text("Label", button.transform, null, 0, -95, 280, 50);
                enemyButtons[i] = button.gameObject.AddComponent<EnemyCodexButton>();
                Set(enemyButtons[i], "_text", label.GetComponent<Localize>());
                Set(enemyButtons[i], "_image", image);
                Set(enemyButtons[i], "_button", button);
            }
            Set(enemyCodex, "_buttons", enemyButtons);
            Set(enemyCodex, "_enemyInfoData", Cards.Enemies);
            Set(enemyCodex, "_cardParent", CardHolder(enemies));
            Set(enemyCodex, "_backButton", enemyBack.gameObject);
            // The entries get their data before the page wakes, so that its OnEnable hides the unseen names.
            var openEnemies = Button("OpenEnemyCodexButton", MainMenu, enemyCodex, nameof(EnemyCodex.SetData), "MainMenu/Enemies", -760, -400);
            openEnemies.onClick.AddListener(() => enemies.gameObject.SetActive(true));
        }

        /// <summary>A hidden full-screen page with its title and a back button that hides it.</summary>
        static RectTransform Page(string name, string title, out Button back)
        {
            var page = Ui<Image>(name, Canvas, 0, 0, 1920, 1080).transform as RectTransform;
            Text($"{name}Title", page, title, 0, 450, 600, 100);
            back = Button($"{name}BackButton", page, () => page.gameObject.SetActive(false), "MainMenu/Back", -760, 460);
            page.gameObject.SetActive(false);
            return page;
        }

        /// <summary>Where an opened card lies: on top of the page, at the card's in-level size.</summary>
        static Transform CardHolder(Transform page)
        {
            var holder = Ui("CardHolder", page, 0, 0, 400, 280);
            holder.localScale = 2.5f * Vector3.one;
            return holder;
        }
    }
}
