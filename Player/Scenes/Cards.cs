using System.Linq;
using Pelrimex.Data;
using Pelrimex.Engine;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The cards and the enemies' info, game content as the editor's assets would hold them: one card
    /// prefab (EnemyCardsController with its pages) per enemy that a player meets, put into
    /// GlobalManager's CardData by the Bootstrap scene's build, and one EnemyInfoData per such enemy
    /// (animated image, name term, its card); an enemy's parts share its info. Card 0 is the Roc's: World0/Level3 (RocWatch, a lone Roc)
    /// shows Card 0. The other enemies' cards are the ones the enemy info bar opens for them.
    /// </summary>
    public static class Cards
    {
        /// <summary>The cards in the order a player meets their enemies: the codex order.</summary>
        static readonly (int index, TileId enemy, int pages)[] Table =
        {
            (1, TileId.Target, 2),
            (2, TileId.Starfish, 2),
            (0, TileId.Roc, 3),
            (3, TileId.DeepOne, 2),
            (4, TileId.PropellerStarfish, 2),
            (5, TileId.Crossfish, 2),
            (6, TileId.Wyvern, 1),
            (7, TileId.Gargoyle, 2),
            (8, TileId.Familiar, 1),
            (9, TileId.Balloner, 2),
            (10, TileId.ShieldMouse, 2),
            (11, TileId.Rug, 1),
            (12, TileId.Pinhead, 2),
            (13, TileId.Frosty, 1),
            (14, TileId.Crab1, 2),
            (15, TileId.Crab2, 2),
            (16, TileId.Starstrider, 1),
            (17, TileId.DragonDrop, 2),
            (18, TileId.Ghost, 2),
            (19, TileId.Beholder, 2),
        };

        /// <summary>The card references, in codex order.</summary>
        public static readonly CardReference[] References = Table.Select(c => Reference(c.index, c.enemy)).ToArray();

        /// <summary>The enemies' info, in codex order; each holds its card's reference.</summary>
        public static readonly EnemyInfoData[] Enemies = Table.Select((c, i) => Info(c.enemy, References[i])).ToArray();

        /// <summary>Makes the card prefabs into CardData.CardPrefabs (by card index); called by the Bootstrap scene's build.</summary>
        public static void Build()
        {
            var prefabs = new GameObject[Table.Length];
            foreach (var card in Table) prefabs[card.index] = Prefab(card.enemy, card.pages);
            Content.CardData.CardPrefabs = prefabs;
        }

        static CardReference Reference(int index, TileId enemy)
        {
            var reference = ScriptableObject.CreateInstance<CardReference>();
            reference.name = $"{enemy}Card";
            reference.CardIndex = index;
            return reference;
        }

        static EnemyInfoData Info(TileId enemy, CardReference card)
        {
            var info = ScriptableObject.CreateInstance<EnemyInfoData>();
            info.name = $"{enemy}Info";
            info.AnimatedSprite = Frames(enemy.ToString(), 4, 32);
            info.NameLoc = $"Enemies/{enemy}";
            info.CardReference = card;
            return info;
        }

        /// <summary>
        /// A card: its name, the pages (terms Cards/ENEMY/N), a dot per page with the filled one at the
        /// current page's place, back and forward, the exit on the last page and the exit in the corner.
        /// </summary>
        static GameObject Prefab(TileId enemy, int pageCount)
        {
            var root = UiPrefab($"{enemy}Card", 400, 280);
            var rect = root.transform;
            var controller = root.AddComponent<EnemyCardsController>();
            Text("Title", rect, $"Enemies/{enemy}", 0, 110, 300, 40);

            var pages = Ui("Pages", rect, 0, 10, 360, 150);
            Set(controller, "_pages", Enumerable.Range(1, pageCount)
                .Select(n => Text($"Page{n}", pages, $"Cards/{enemy}/{n}", 0, 0, 360, 150).gameObject).ToArray());

            // The filled dot's sibling index is the page's; a layout group would place the dots by it.
            var dots = Ui("Dots", rect, 0, -80, 20 * pageCount, 20);
            var filled = Ui<Image>("FilledDot", dots, 0, 0, 10, 10);
            for (int n = 1; n < pageCount; n++) Ui<Image>("Dot", dots, 0, 0, 10, 10);
            Set(controller, "_filledDot", filled.transform);

            Set(controller, "_prevButton", Button("ButtonBack", rect, controller, nameof(EnemyCardsController.PrevPage), "Card/Back", -130, -115, 120, 40).gameObject);
            Set(controller, "_nextButton", Button("ButtonForward", rect, controller, nameof(EnemyCardsController.NextPage), "Card/Next", 130, -115, 120, 40).gameObject);
            Set(controller, "_lastButton", Button("ButtonExitLast", rect, term: "Card/Done", x: 130, y: -115, width: 120, height: 40).gameObject);
            Button("ButtonExit", rect, term: "Card/Close", x: 160, y: 115, width: 70, height: 40);
            return root;
        }
    }
}
