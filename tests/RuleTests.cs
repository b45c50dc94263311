/*
 * Tests rules directly, without a scene: boards are built from bare Grid and Chess objects, and
 * the GameUtil and ShopUtil singletons and PrefsUtil are called directly.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on that need no scene: captures and moves, names, bet ratios, shop
/// promotions, and saved values lasting through Easy Save.
/// </summary>
public class RuleTests
{
	/// <summary>
	/// Every cell of the ROWS x COLUMNS board knows its own coordinates and holds no piece.
	/// </summary>
	static Grid[,] EmptyBoard()
	{
		Grid[,] grids = new Grid[GameController.ROWS, GameController.COLUMNS];
		for (int x = 0; x < GameController.ROWS; x++)
			for (int y = 0; y < GameController.COLUMNS; y++)
				grids[x, y] = new Grid { x = x, y = y };
		return grids;
	}

	/// <summary>
	/// Links the piece and the cell in both directions, because the capture and move checks read
	/// either side.
	/// </summary>
	static Chess Put(Grid[,] grids, ChessType type, int x, int y)
	{
		Chess chess = new GameObject(type.ToString()).AddComponent<Chess>();
		chess.Type = type;
		chess.Grid = grids[x, y];
		grids[x, y].chess = chess;
		return chess;
	}

	/// <summary>
	/// With the cannon at (0,0) and the king at (0,3), the capture is refused with no screen,
	/// allowed with one at (0,1), and refused with two. The cannon also cannot take the adjacent
	/// (0,1) piece, which has no screen.
	/// </summary>
	[Fact]
	public void CannonNeedsExactlyOneScreenOnItsLine()
	{
		Grid[,] grids = EmptyBoard();
		Chess cannon = Put(grids, ChessType.Cannon, 0, 0);
		Chess king = Put(grids, ChessType.King, 0, 3);
		Assert.False(cannon.CanEat(king, grids));
		Put(grids, ChessType.Soldier, 0, 1);
		Assert.True(cannon.CanEat(king, grids));
		Put(grids, ChessType.Soldier, 0, 2);
		Assert.False(cannon.CanEat(king, grids));
		Assert.False(cannon.CanEat(grids[0, 1].chess, grids));
	}

	/// <summary>
	/// The pieces are placed adjacent in pairs: soldier and king along y, and soldier, general and
	/// horse along x.
	/// </summary>
	[Fact]
	public void RanksDecideAdjacentCaptures()
	{
		Grid[,] grids = EmptyBoard();
		Chess soldier = Put(grids, ChessType.Soldier, 1, 1);
		Chess king = Put(grids, ChessType.King, 1, 2);
		Chess general = Put(grids, ChessType.General, 2, 1);
		Chess horse = Put(grids, ChessType.Horse, 3, 1);
		Assert.True(soldier.CanEat(king, grids));
		Assert.False(soldier.CanEat(general, grids));
		Assert.False(king.CanEat(soldier, grids));
		Assert.True(general.CanEat(soldier, grids));
		Assert.True(general.CanEat(horse, grids));
		Assert.False(horse.CanEat(general, grids));
	}

	/// <summary>
	/// From (1,1), the car may move to the empty (2,1) but not to the occupied (1,2), the two-step
	/// (3,1) or the diagonal (2,2).
	/// </summary>
	[Fact]
	public void MovesAreOneStepIntoAnEmptyCell()
	{
		Grid[,] grids = EmptyBoard();
		Chess car = Put(grids, ChessType.Car, 1, 1);
		Put(grids, ChessType.Soldier, 1, 2);
		Assert.True(car.CanMoveTo(grids[2, 1]));
		Assert.False(car.CanMoveTo(grids[1, 2]));
		Assert.False(car.CanMoveTo(grids[3, 1]));
		Assert.False(car.CanMoveTo(grids[2, 2]));
	}

	[Fact]
	public void NamesRejectReservedWordsAndSymbols()
	{
		GameUtil gameUtil = GameUtil.GetInstance();
		Assert.False(gameUtil.IsValidName("Admin"));
		Assert.True(gameUtil.IsValidName("Ann"));
		Assert.True(gameUtil.HasInvalidChar("Ann!"));
		Assert.True(gameUtil.HasInvalidChar(" Ann"));
		Assert.False(gameUtil.HasInvalidChar("Ann Lee"));
	}

	[Fact]
	public void BetRatioMultipliesTheTwoTypesRatios()
	{
		GameUtil gameUtil = GameUtil.GetInstance();
		gameUtil.SetChessTypeRatios("1,2,3,4,5,6,7");
		// The result for Car and Horse is the product of their two entries in the ratio list.
		Assert.Equal(12, gameUtil.GetBetRatio(ChessType.Car, ChessType.Horse));
		// With a list shorter than the types, King against King gives 1.
		gameUtil.SetChessTypeRatios("2,3");
		Assert.Equal(1, gameUtil.GetBetRatio(ChessType.King, ChessType.King));
	}

	[Fact]
	public void PromotionParsesBonusesAndOrderOnlyWhileTimeIsLeft()
	{
		ShopUtil shopUtil = ShopUtil.GetInstance();
		// Bonus "120" becomes a rate of 1.2. The order entries "2-1", "1-2" and "5" give Popular,
		// Suggested and orderID 5 for the first three items.
		shopUtil.InitPromotion(3, 10, "120,50", "2-1,1-2,5");
		Assert.True(shopUtil.HasLimitedTimePromotion());
		Assert.Equal(1.2f, shopUtil.shopItems[0].bonusRate, 3);
		Assert.Equal(PromotionType.Popular, shopUtil.shopItems[0].promotionType);
		Assert.Equal(PromotionType.Suggested, shopUtil.shopItems[1].promotionType);
		Assert.Equal(5, shopUtil.shopItems[2].orderID);
		// Reinitialising with these values leaves no limited-time promotion.
		shopUtil.InitPromotion(4, 1, "200", "");
		Assert.False(shopUtil.HasLimitedTimePromotion());
	}

	[Fact]
	public void SavedValuesLastInTheDataFolder()
	{
		// A fresh GUID folder keeps each run's saves apart, so Directory.GetFiles finds only this
		// test's file.
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rules-" + System.Guid.NewGuid());
		System.Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		PrefsUtil.SaveValue("nn", "Ann");
		PrefsUtil.SaveValue("pwd", "secret", true);
		PrefsUtil.SaveIntegerArray("acc", new int[] { 8, 9 });
		Assert.Equal("Ann", PrefsUtil.GetString("nn"));
		Assert.Equal("secret", PrefsUtil.GetString("pwd", "", true));
		Assert.Equal(new int[] { 8, 9 }, PrefsUtil.GetIntArray("acc"));
		// The value saved with the extra true flag must not appear as plain text in the saved
		// file.
		Assert.DoesNotContain("secret", System.IO.File.ReadAllText(System.IO.Directory.GetFiles(dir)[0]));
		// A key that was never saved returns the given default.
		Assert.Equal(7, PrefsUtil.GetInt("missing", 7));
	}
}
