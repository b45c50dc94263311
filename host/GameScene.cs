/*
 * Builds the Game scene from its root controllers, then fills the arrays, prefabs and hidden
 * panels those controllers index, and renders the board as text. Scenes.Root either reuses an
 * object that already carries the component or makes an inactive placeholder. Prefabs are moved
 * under an inactive "Prefabs" root so they stay dormant. Build activates the roots only after all
 * filling is done, so each controller's Awake and OnEnable see a complete scene. Board reads the
 * object named "Game" and its GameController's grid, so it works only after Build has run.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// The Game scene: the board's controller on "Game" and the game server's controller beside it, the
/// controllers whose Start the game needs switched on, and what the scene's prefabs and rows hold;
/// the rest of the scene comes from the field filling. MainController is kept from MainMenu.
/// </summary>
public static class GameScene
{
    /// <summary>The tally board's 16 slots, in Player.CreateChesses' order.</summary>
    static readonly ChessType[] Slots =
    {
        ChessType.Soldier, ChessType.Soldier, ChessType.Soldier, ChessType.Soldier, ChessType.Soldier,
        ChessType.Cannon, ChessType.Cannon, ChessType.Horse, ChessType.Horse, ChessType.Car, ChessType.Car,
        ChessType.Elephant, ChessType.Elephant, ChessType.General, ChessType.General, ChessType.King,
    };

    public static void Build()
    {
        // The GameController here is the one FillBoard fills and Board later reads through the
        // object named "Game".
        GameObject game = Scenes.Root("Game", typeof(GameController));
        GameObject sfs = Scenes.Root("GameSFSController", typeof(GameSFSController));
        GameObject camera = Scenes.Root("Camera", typeof(Camera));
        GameObject history = Scenes.Root("HistoryController", typeof(HistoryController));
        GameObject playerInfo = Scenes.Root("PlayerInfoController", typeof(PlayerInfoController));
        GameObject rps = Scenes.Root("RPSController", typeof(RPSController));
        // Anything parented here is inactive in the hierarchy, so prefabs neither wake nor appear
        // on screen; this root is never switched on.
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // This must run before Activate at the end of Build, because activation runs Awake and
        // OnEnable on objects that expect these arrays to be filled.
        FillBoard(game.GetComponent<GameController>(), prefabs);
        DialogChat chat = sfs.GetComponent<GameSFSController>().dialogChat;
        // Makes 32 slots, named imgEmotion0 through imgEmotion31.
        chat.imgEmotions = Scenes.Children<UISprite>(chat.tabEmotions.transform, Scenes.Names("imgEmotion", 32));
        // Six rows of two sentences, as DialogChat.SentenceClicked lays them out.
        chat.lblSentences = Scenes.Children<UILabel>(chat.tabSentences.transform, Scenes.Names("lblSentence", 12));
        Scenes.Object("DialogChatInput", chat.tabChat.transform, typeof(DialogChatInput));
        // Placing it under PlayerInfoController means it is switched on together with that root.
        ThrowItemController thrower = Scenes.Object("ThrowItemController", playerInfo.transform, typeof(ThrowItemController)).GetComponent<ThrowItemController>();
        thrower.eggPrefab.AddComponent<ThrowEggEffect>();
        thrower.bombPrefab.AddComponent<ThrowBombEffect>();
        thrower.shitPrefab.AddComponent<ThrowShitEffect>();
        thrower.tomatoPrefab.AddComponent<ThrowTomatoEffect>();
        // These are reparented only after the effects are added, so the effects stay on the
        // dormant prefabs rather than on live objects.
        foreach (GameObject prefab in new[] { thrower.eggPrefab, thrower.bombPrefab, thrower.shitPrefab, thrower.tomatoPrefab })
        {
            prefab.transform.parent = prefabs.transform;
        }
        DialogBankruptPackPromotion packs = sfs.GetComponent<GameSFSController>().dialogEndedOnline.dialogBankrupPackPromotion;
        packs.shopItemControllers = Scenes.Children<ShopItemController>(packs.transform, "pack0", "pack1");
        // Roots switch on in this order, so their Awake methods run in this order; the Prefabs
        // root is never activated.
        Scenes.Activate(camera, game, sfs, history, playerInfo, rps);
    }

    /// <summary>The prefabs (kept under an inactive root, as assets), the rows and the hidden panels.</summary>
    static void FillBoard(GameController gc, GameObject prefabs)
    {
        foreach (GameObject prefab in new[] { gc.chessPrefab, gc.chessEatenPrefab })
        {
            prefab.transform.parent = prefabs.transform;
            // Both piece prefabs start face down.
            prefab.GetComponent<UISprite>().spriteName = "chess_back";
            prefab.GetComponent<BoxCollider2D>();
            prefab.GetComponent<Chess>();
        }
        gc.chessIndicator.transform.parent = gc.boardParent;
        gc.chessIndicator.transform.localPosition = new Vector3(0, 500, 0);
        gc.chessIndicator.spriteName = "chess_indicator";
        gc.panMenu.SetActive(false);

        PlayerInfoController info = gc.playerInfoController;
        // The eaten-piece parents hang under the player info panels, so captured pieces show
        // beside each player.
        gc.chessEatenParent1.parent = info.EatenChesses1.transform;
        gc.chessEatenParent2.parent = info.EatenChesses2.transform;
        info.dialogReport.imgRadioBoxes = Scenes.Children<UISprite>(info.dialogReport.panNormal.transform, Scenes.Names("imgRadioBox", 4));
        foreach (UISprite box in info.dialogReport.imgRadioBoxes)
        {
            box.spriteName = "radio_off";
        }
        DialogEndedOnline ended = gc.gameSFSController.dialogEndedOnline;
        ended.dialogReportGame.imgScoreArr = Scenes.Children<UISprite>(ended.dialogReportGame.transform, Scenes.Names("imgScore", 5));
        ended.dialogReportGame.imgProblemArr = Scenes.Children<UISprite>(ended.dialogReportGame.transform, Scenes.Names("imgProblem", 3));
        ended.dialogReportPlayer.imgProblemArr = Scenes.Children<UISprite>(ended.dialogReportPlayer.transform, Scenes.Names("imgProblem", 4));
        ended.dialogRankChange.imgStarArr = Scenes.Children<UISprite>(ended.dialogRankChange.transform, Scenes.Names("imgStar", 5));
        ended.dialogRankChange.lblStarArr = Scenes.Children<UILabel>(ended.dialogRankChange.transform, Scenes.Names("lblStar", 5));

        ChessEatenController tally = gc.chessEatenController;
        // Makes one slot per entry in Slots, named chess0 through chess15, and slot i takes type
        // Slots[i]; for example, chess5 is the first Cannon.
        tally.chessEatenChess = Scenes.Children<ChessEatenChess>(tally.transform, Scenes.Names("chess", Slots.Length));
        for (int i = 0; i < Slots.Length; i++)
        {
            tally.chessEatenChess[i].Type = Slots[i];
            // Every cross mark starts hidden.
            tally.chessEatenChess[i].ImgX.SetActive(false);
        }

        ExplosionEffect explosion = gc.explosionEffect;
        explosion.ImgExplosion = Scenes.Children<UISprite>(explosion.transform, Scenes.Names("imgExplosion", 3));

        gc.historyController.replay.SetActive(false);
        gc.historyController.replayEnd.SetActive(false);
    }

    /// <summary>
    /// The board as text for the host's show: one line per row x, one cell per column y; "##" face
    /// down, "R"/"B" and the type's number face up, ".." empty; then whose turn it is.
    /// </summary>
    public static string Board()
    {
        // Commands.Show calls this only after it finds an object named "Game".
        GameController gc = GameObject.Find("Game").GetComponent<GameController>();
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // Grids is indexed [row, column], so the outer loop emits one text line per row x.
        for (int x = 0; x < GameController.ROWS; x++)
        {
            sb.Append("  ");
            for (int y = 0; y < GameController.COLUMNS; y++)
            {
                Chess c = gc.Grids[x, y].chess;
                // Each cell is three characters wide: " .." when empty, " ##" when face down, and
                // otherwise a colour letter followed by the type's enum number; for example, a
                // face-up red piece whose type value is 3 prints " R3".
                sb.Append(c == null ? " .." : !c.IsFlipped ? " ##" : " " + (c.Owner.isRed ? "R" : "B") + (int)c.Type);
            }
            sb.AppendLine();
        }
        // The turn is the raw CurrentPlayerIndex, with " (not playing)" appended whenever
        // IsPlaying is false.
        sb.AppendLine("  turn: " + gc.CurrentPlayerIndex + (gc.IsPlaying ? "" : " (not playing)"));
        return sb.ToString();
    }
}
