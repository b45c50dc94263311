/*
 * Chooses a turn for a computer player on a 4 by 8 board (x 0–3, y 0–7, as the hard-coded bounds
 * assume) of hidden and revealed pieces, deciding between revealing a hidden piece and moving a
 * revealed one. updateAIAction must run first. It rebuilds the acting colour's candidate moves by
 * simulating each one-step move and scoring the resulting board with getMoveChessScore. It then
 * refills the flip-score tables from reveal probabilities, neighbour safety, horse/car bonuses and
 * cannon lines, adding cannon jump captures to the same move list. getAIAction compares the best
 * move with flipping, and getFlipChess or getMoveChess return the concrete choice, all reading the
 * shared GameController's board, captured lists and last-moved pieces.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-turn state lives in fields: the move lists and flip-score tables are replaced on each
/// updateAIAction, while riskyFlipChess and aiSameStepToMoveRemain carry over from turn to turn.
/// </summary>
public class AIController : MonoBehaviour
{
    /// <summary>
    /// Budget for risky flip bonuses: each opposing horse or car found beside a hidden square
    /// spends 1 in updateRiskyFlipMark, and at 0 or below isNotFlippedMostLargeChess returns false,
    /// so no more risky marks are given. Only this initializer and Init set it to 2; the per-turn
    /// update does not.
    /// </summary>
    int riskyFlipChess = 2;

    /// <summary>
    /// Candidate moves per colour, each a PathData holding the moving chess, target square and
    /// netScore; updateAIAction replaces both with empty lists, and in one update only the acting
    /// colour's list receives entries, from updateMoveChessAction and updateCannonFlipScore.
    /// </summary>
    List<PathData> redMoveChessActionList;
    List<PathData> blackMoveChessActionList;

    /// <summary>
    /// Flip desirability per square, indexed [x][y]; updateFlipScore allocates both tables zeroed
    /// but fills only the acting colour's, with -1 on empty or revealed squares and non-negative
    /// sums on hidden ones.
    /// </summary>
    int[][] redChessFlipScore;
    int[][] blackChessFlipScore;

    /// <summary>
    /// Chance that the next revealed piece has this colour and type, indexed by (int)ChessType from
    /// 1 to 7; index 0 stays 0. Rebuilt by updateFlipProbability at the start of each
    /// updateFlipScore.
    /// </summary>
    float[] redChessFlipProbability;
    float[] blackChessFlipProbability;

    /// <summary>
    /// Countdown that updateMoveChessAction uses to detect repeated play: reset to 5, lowered by
    /// one on each qualifying turn, and once below 1 every candidate move of the chess held in
    /// OppLastChess gets -9999.
    /// </summary>
    int aiSameStepToMoveRemain;

    /// <summary>
    /// Bonus a revealed piece adds to its side's evaluation by square, indexed [x][y]: 2 at the
    /// corners, 3 along the border, up to 5 at x 1–2, y 3–4. HideInInspector only keeps it off the
    /// Unity inspector.
    /// </summary>
    [HideInInspector]public int[][] PositionScore = new int[][] {
        new int[]{ 2 , 3 , 3 , 3 , 3 , 3 , 3 , 2 },
        new int[]{ 3 , 4 , 4 , 5 , 5 , 4 , 4 , 3 },
        new int[]{ 3 , 4 , 4 , 5 , 5 , 4 , 4 , 3 },
        new int[]{ 2 , 3 , 3 , 3 , 3 , 3 , 3 , 2 },
    };

    GameController gameController;

    /// <summary>
    /// Must be called before any update: stores the controller whose Grids, captured lists and
    /// last-moved pieces every method reads, and refills the risky-flip budget to 2.
    /// </summary>
    public void Init(GameUtil _gameUtil, GameController _gameController)
    {
        gameController = _gameController;
        riskyFlipChess = 2;
    }

    public void Start ()
    {
    }

    /// <summary>
    /// Call once per AI turn before getAIAction, getFlipChess or getMoveChess, which read only what
    /// this builds; the lists and tables stay null until the first call. Order matters:
    /// updateMoveChessAction fills the fresh list first, then updateFlipScore appends cannon
    /// captures to that same list.
    /// </summary>
    public void updateAIAction(bool isRedPlayer)
    {
        Debug.Log("========================================================================");
        Debug.Log("========================================================================");
        Debug.Log("============================ updateAIAction ============================");
        Debug.Log("========================================================================");
        Debug.Log("========================================================================");
        redMoveChessActionList = new List<PathData>();
        blackMoveChessActionList = new List<PathData>();

        updateMoveChessAction(isRedPlayer);
        updateFlipScore(isRedPlayer);
    }

    /// <summary>
    /// Decides between revealing and moving for the acting colour from the state left by the last
    /// updateAIAction; the call to getMoveChess also sorts the stored list in place.
    /// </summary>
    public AIActionType getAIAction(bool isRedPlayer)
    {
        if (hasFlipChess())
        {
            PathData targetChess = getMoveChess(isRedPlayer);
            // Moving wins only when the best candidate strictly improves the evaluation. Example:
            // best netScore 0 or -9999 gives FlipChess, best 35 gives MoveChess, and an empty list
            // (null) also falls back to flipping.
            if (targetChess != null && targetChess.netScore > 0)
            {
                return AIActionType.MoveChess;
            }
            else
            {
                return AIActionType.FlipChess;
            }
        }
        else
        {
            // With no hidden piece left, moving is returned even when the list is empty or every
            // score is negative.
            return AIActionType.MoveChess;
        }
    }

    /// <summary>
    /// Returns a random hidden piece from the squares sharing the highest score in the acting
    /// colour's flip table, or null when no square reaches that score.
    /// </summary>
    public Chess getFlipChess(bool isRedPlayer)
    {
        List<Chess> maxScoreChesses = new List<Chess>();
        Grid[,] grids = gameController.Grids;
        // Starting at 0 keeps the -1 marks of empty and revealed squares from ever being the
        // maximum; if every hidden square scores 0, those zero squares become the candidates.
        int maxScore = 0;
        int[][] chessFlipScore;
        if (isRedPlayer)
        {
            chessFlipScore = redChessFlipScore;
        }
        else
        {
            chessFlipScore = blackChessFlipScore;
        }

        for (int x = 0; x <= 3; x++)
        {
            for (int y = 0; y <= 7; y++)
            {
                if (chessFlipScore[x][y] > maxScore)
                {
                    maxScore = chessFlipScore[x][y];
                }
            }
        }

        for (int x = 0; x <= 3; x++)
        {
            for (int y = 0; y <= 7; y++)
            {
                if (chessFlipScore[x][y] == maxScore)
                {
                    maxScoreChesses.Add(grids[x, y].chess);
                }
            }
        }

        // Empty only when no square equals the maximum, as when every square holds -1 because
        // nothing is hidden.
        if (maxScoreChesses.Count > 0)
        {
            // Unity's integer Random.Range excludes its upper bound, so r is always a valid index
            // and ties are broken uniformly.
            int r = Random.Range(0, maxScoreChesses.Count);
            return maxScoreChesses[r];
        }
        else
        {
            return null;
        }

    }

    /// <summary>
    /// Returns the highest-netScore candidate of the acting colour, or null when the list is empty;
    /// negative scores are returned as well.
    /// </summary>
    public PathData getMoveChess(bool isRedPlayer)
    {
        List<PathData> moveChessActionList;
        if (isRedPlayer)
        {
            moveChessActionList = redMoveChessActionList;
        } else
        {
            moveChessActionList = blackMoveChessActionList;
        }
        // Sorts the stored list in place, descending by netScore; List.Sort is not stable, so
        // which of several equal scores comes first is not tied to insertion order.
        moveChessActionList.Sort(delegate (PathData action1, PathData action2)
        {
            return action2.netScore.CompareTo(action1.netScore);
        });
        if (moveChessActionList.Count > 0)
        {
            return moveChessActionList[0];
        } else
        {
            return null;
        }
    }

    /// <summary>
    /// Collects the acting colour's one-step moves: every revealed own piece may step left, up,
    /// right or down onto an empty square or onto a revealed opposing piece it can capture. Each
    /// step is scored as the change in getMoveChessScore from the real board, and all steps are
    /// kept, negative ones included.
    /// </summary>
    public void updateMoveChessAction(bool isRedPlayer)
    {
        Debug.Log("*********************************************");
        Debug.Log("*********** updateMoveChessAction ***********");
        // Baseline evaluation of the real board (null data means no simulated move); each
        // candidate's netScore is its simulated score minus this.
        int oldScore = getMoveChessScore(null, isRedPlayer);
        Debug.Log(">>>> finish getMoveChessScore: <<<<" );
        Grid[,] grids = gameController.Grids;
        List<PathData> moveChessActionList;

        if (isRedPlayer)
        {
            moveChessActionList = redMoveChessActionList;
        }
        else
        {
            moveChessActionList = blackMoveChessActionList;
        }

        // Repetition guard: when the same opposing piece moved again (OppLastChess equals the
        // tracked OppCurrentChess), BothPlayersGot2OrMoreChesses holds and that piece can capture
        // MyLastChess, the countdown falls by one. Any other turn starts tracking the new
        // OppLastChess and resets the countdown to 5.
        if (gameController.MyLastChess != null && gameController.OppLastChess != null && 
            gameController.OppLastChess == gameController.OppCurrentChess && gameController.BothPlayersGot2OrMoreChesses())
        {
            // Since MyLastChess is already known not null, canMoveTo is true here only when
            // OppLastChess can capture it.
            if (canMoveTo(gameController.OppLastChess, gameController.MyLastChess))
            {
                aiSameStepToMoveRemain--;
            }
        } else
        {
            gameController.OppCurrentChess = gameController.OppLastChess;
            // Example: from 5, five consecutive qualifying turns bring the countdown to 0, after
            // which the -9999 penalty below applies.
            aiSameStepToMoveRemain = 5;
        }
        for (int x = 0; x < GameController.ROWS; x++)
        {
            for (int y = 0; y < GameController.COLUMNS; y++)
            {
                Chess chess = grids[x, y].chess;
                // Only revealed pieces of the acting colour can move; hidden ones can only be
                // flipped.
                if (chess != null && chess.IsFlipped && chess.Owner.isRed == isRedPlayer)
                {
                    // handle move left
                    if (x > 0)
                    {
                        // canMoveTo accepts an empty square (null) or a revealed opposing piece of
                        // a type this piece can eat.
                        if (canMoveTo(chess, grids[x - 1, y].chess))
                        {
                            PathData pathDataLeft = new PathData();
                            pathDataLeft.chess = chess;
                            pathDataLeft.x = x - 1;
                            pathDataLeft.y = y;
                            // Once the countdown is below 1, a move of the piece held in
                            // OppLastChess gets -9999, so it sorts last and never counts as an
                            // improvement in getAIAction.
                            if (aiSameStepToMoveRemain < 1 && gameController.OppLastChess == pathDataLeft.chess)
                            {
                                pathDataLeft.netScore = -9999;
                            } else
                            {
                                // Example: baseline 120 and simulated board 150 give netScore 30,
                                // which getAIAction treats as worth moving.
                                pathDataLeft.netScore = getMoveChessScore(pathDataLeft, isRedPlayer) - oldScore;
                            }
                            if (pathDataLeft.netScore > 0)
                            {
                                Debug.Log(">>>>>ACCETPED>>>>>>>Score Change: " + pathDataLeft.netScore + ">>>>>>>>>>>>> ACTION:" + pathDataLeft.chess.Type + " at (" + pathDataLeft.chess.GetX() + "," + pathDataLeft.chess.GetY() + ") move to (" + pathDataLeft.x + "," + pathDataLeft.y + ")");
                            } else
                            {
                                Debug.Log(">>>>>REJECTED>>>>>>>Score Change: " + pathDataLeft.netScore + ">>>>>>>>>>>>> ACTION:" + pathDataLeft.chess.Type + " at (" + pathDataLeft.chess.GetX() + "," + pathDataLeft.chess.GetY() + ") move to (" + pathDataLeft.x + "," + pathDataLeft.y + ")");
                            }

                            // Added whatever its sign; getMoveChess and getAIAction do the
                            // filtering by score.
                            moveChessActionList.Add(pathDataLeft);
                        }

                    }
                    // handle move up
                    if (y > 0)
                    {
                        if (canMoveTo(chess, grids[x, y - 1].chess))
                        {
                            PathData pathDataUp = new PathData();
                            pathDataUp.chess = chess;
                            pathDataUp.x = x;
                            pathDataUp.y = y - 1;
                            if (aiSameStepToMoveRemain < 1 && gameController.OppLastChess == pathDataUp.chess)
                            {
                                pathDataUp.netScore = -9999;
                            }
                            else
                            {
                                pathDataUp.netScore = getMoveChessScore(pathDataUp, isRedPlayer) - oldScore;
                            }
                            if (pathDataUp.netScore > 0)
                            {
                                Debug.Log(">>>>>ACCETPED>>>>>>>Score Change: " + pathDataUp.netScore + ">>>>>>>>>>>>> ACTION:" + pathDataUp.chess.Type + " at (" + pathDataUp.chess.GetX() + "," + pathDataUp.chess.GetY() + ") move to (" + pathDataUp.x + "," + pathDataUp.y + ")");
                            } else
                            {
                                Debug.Log(">>>>>REJECTED>>>>>>>Score Change: " + pathDataUp.netScore + ">>>>>>>>>>>>> ACTION:" + pathDataUp.chess.Type + " at (" + pathDataUp.chess.GetX() + "," + pathDataUp.chess.GetY() + ") move to (" + pathDataUp.x + "," + pathDataUp.y + ")");
                            }

                            moveChessActionList.Add(pathDataUp);
                        }
                    }
                    // handle move right
                    if (x < 3)
                    {
                        // The right and down bounds are hard-coded as x 3 and y 7 rather than
                        // taken from ROWS and COLUMNS.
                        if (canMoveTo(chess, grids[x + 1, y].chess))
                        {
                            PathData pathDataRight = new PathData();
                            pathDataRight.chess = chess;
                            pathDataRight.x = x + 1;
                            pathDataRight.y = y;
                            if (aiSameStepToMoveRemain < 1 && gameController.OppLastChess == pathDataRight.chess)
                            {
                                pathDataRight.netScore = -9999;
                            }
                            else
                            {
                                pathDataRight.netScore = getMoveChessScore(pathDataRight, isRedPlayer) - oldScore;
                            }
                            if (pathDataRight.netScore > 0)
                            {
                                Debug.Log(">>>>>ACCETPED>>>>>>>Score Change: " + pathDataRight.netScore + ">>>>>>>>>>>>> ACTION:" + pathDataRight.chess.Type + " at (" + pathDataRight.chess.GetX() + "," + pathDataRight.chess.GetY() + ") move to (" + pathDataRight.x + "," + pathDataRight.y + ")");
                            }
                            else
                            {
                                Debug.Log(">>>>>REJECTED>>>>>>>Score Change: " + pathDataRight.netScore + ">>>>>>>>>>>>> ACTION:" + pathDataRight.chess.Type + " at (" + pathDataRight.chess.GetX() + "," + pathDataRight.chess.GetY() + ") move to (" + pathDataRight.x + "," + pathDataRight.y + ")");
                            }

                            moveChessActionList.Add(pathDataRight);
                        }
                    }
                    // handle move down
                    if (y < 7)
                    {
                        if (canMoveTo(chess, grids[x, y + 1].chess))
                        {
                            PathData pathDataDown = new PathData();
                            pathDataDown.chess = chess;
                            pathDataDown.x = x;
                            pathDataDown.y = y + 1;
                            if (aiSameStepToMoveRemain < 1 && gameController.OppLastChess == pathDataDown.chess)
                            {
                                pathDataDown.netScore = -9999;
                            }
                            else
                            {
                                pathDataDown.netScore = getMoveChessScore(pathDataDown, isRedPlayer) - oldScore;
                            }
                            if (pathDataDown.netScore > 0)
                            {
                                Debug.Log(">>>>>ACCETPED>>>>>>>Score Change: " + pathDataDown.netScore + ">>>>>>>>>>>>> ACTION:" + pathDataDown.chess.Type + " at (" + pathDataDown.chess.GetX() + "," + pathDataDown.chess.GetY() + ") move to (" + pathDataDown.x + "," + pathDataDown.y + ")");
                            }
                            else
                            {
                                Debug.Log(">>>>>REJECTED>>>>>>>Score Change: " + pathDataDown.netScore + ">>>>>>>>>>>>> ACTION:" + pathDataDown.chess.Type + " at (" + pathDataDown.chess.GetX() + "," + pathDataDown.chess.GetY() + ") move to (" + pathDataDown.x + "," + pathDataDown.y + ")");
                            }

                            moveChessActionList.Add(pathDataDown);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Rebuilds the acting colour's flip scores in two passes. The first marks each square from its
    /// neighbours (safety, risky horse/car bonus, opposing cannon neighbours). The second applies
    /// cannon lines and runs only after the first is complete, because its CASE 1 sets a square to
    /// 0 and must overwrite the first pass's additions rather than be added to.
    /// </summary>
    public void updateFlipScore(bool isRedPlayer)
    {
        Debug.Log("*********************************************");
        Debug.Log("************** updateFlipScore **************");

        // Must come before the marks below, which read the probability arrays it rebuilds.
        updateFlipProbability();

        // Both tables are reallocated and zeroed, but only the acting colour's receives scores;
        // the other stays all zero.
        redChessFlipScore = new int[GameController.ROWS][];
        blackChessFlipScore = new int[GameController.ROWS][];
        for (int x = 0; x < GameController.ROWS; x++)
        {
            redChessFlipScore[x] = new int[GameController.COLUMNS];
            blackChessFlipScore[x] = new int[GameController.COLUMNS];
            for (int y = 0; y < GameController.COLUMNS; y++)
            {
                redChessFlipScore[x][y] = 0;
                blackChessFlipScore[x][y] = 0;
            }
        }

        int[][] chessFlipScore;
        if (isRedPlayer)
        {
            chessFlipScore = redChessFlipScore;
        } else
        {
            chessFlipScore = blackChessFlipScore;
        }
        
        Debug.Log("---------------------------- updateFlipMark --------------------------------");
        for (int x = 0; x < GameController.ROWS; x++)
        {
            for (int y = 0; y < GameController.COLUMNS; y++)
            {
                // Neighbours by direction: 0 down (y + 1), 1 right (x + 1), 2 up (y - 1), 3 left
                // (x - 1); an entry stays null off the board or on an empty square.
                Chess[] chess_p1 = new Chess[4];
                if (x > 0 && gameController.Grids[x - 1, y].chess != null) //left
                {
                    chess_p1[3] = gameController.Grids[x - 1, y].chess;
                }
                if (x < 3 && gameController.Grids[x + 1, y].chess != null) //right
                {
                    chess_p1[1] = gameController.Grids[x + 1, y].chess;
                }
                if (y > 0 && gameController.Grids[x, y - 1].chess != null) //up
                {
                    chess_p1[2] = gameController.Grids[x, y - 1].chess;
                }
                if (y < 7 && gameController.Grids[x, y + 1].chess != null) //down
                {
                    chess_p1[0] = gameController.Grids[x, y + 1].chess;
                }

                //not flip
                if (gameController.Grids[x, y].chess != null && gameController.Grids[x, y].chess.IsFlipped)
                {
                    // -1 marks squares that cannot be flipped; getFlipChess never picks them
                    // because its maximum starts at 0.
                    chessFlipScore[x][y] = -1;
                }
                else if (gameController.Grids[x, y].chess == null)
                {
                    chessFlipScore[x][y] = -1;
                }
                else
                {
                    // Hidden squares get the safety mark added with +=, so cannon marks that
                    // neighbours visited earlier in this loop gave the square are kept.
                    updateSafetyMark(gameController.Grids[x, y].chess, chess_p1, isRedPlayer);
                }

                // The risky mark goes only to hidden squares, the ones a flip can pick; the cannon
                // mark runs for every occupied square. updateCannonScore acts only when the square
                // holds a flipped opposing cannon and then scores that cannon's hidden neighbours.
                if (gameController.Grids[x, y].chess != null)
                {
                    // Also gated by isNotFlippedMostLargeChess, which checks the risky budget and
                    // counts the acting colour's revealed or captured king, general and elephant
                    // pieces.
                    if (!gameController.Grids[x, y].chess.IsFlipped && isNotFlippedMostLargeChess(isRedPlayer)) 
                    {
                        updateRiskyFlipMark(gameController.Grids[x, y].chess, chess_p1, isRedPlayer);
                    }
                    updateCannonScore(gameController.Grids[x, y].chess, chess_p1, isRedPlayer);
                }
            }
        }

        Debug.Log("---------------------------- updateCannonFlipScore --------------------------------");
        for (int x = 0; x < GameController.ROWS; x++)
        {
            for (int y = 0; y < GameController.COLUMNS; y++)
            {
                if (gameController.Grids[x, y].chess != null)
                {
                    // Each call runs a whole-board baseline evaluation, so this pass costs one
                    // evaluation per occupied square plus one per cannon capture it records.
                    updateCannonFlipScore(x, y, isRedPlayer);
                }
            }
        }
    }

    /// <summary>
    /// Recomputes reveal chances from the full starting set of 16 pieces per colour (5, 2, 2, 2, 2,
    /// 2, 1 for type indices 1 to 7), removing every piece already seen.
    /// </summary>
    public void updateFlipProbability()
    {
        Debug.Log("---------------------------- updateFlipProbability --------------------------------");

        int[] redChessCount = new int[8];
        int[] blackChessCount = new int[8];
        redChessFlipProbability = new float[8];
        blackChessFlipProbability = new float[8];
        redChessCount[0] = 0;
        redChessCount[1] = 5;
        redChessCount[2] = 2;
        redChessCount[3] = 2;
        redChessCount[4] = 2;
        redChessCount[5] = 2;
        redChessCount[6] = 2;
        redChessCount[7] = 1;
        blackChessCount[0] = 0;
        blackChessCount[1] = 5;
        blackChessCount[2] = 2;
        blackChessCount[3] = 2;
        blackChessCount[4] = 2;
        blackChessCount[5] = 2;
        blackChessCount[6] = 2;
        blackChessCount[7] = 1;

        // This counts pieces that are not revealed: revealed pieces on the grid and captured ones
        // (revealed before they were taken) leave the count. Example: 10 revealed pieces leave
        // 22, and if one of them is a red type-1 piece, red type 1 gets 4/22 ≈ 0.18.
        int unflipedChessCount = 32;
        // List 1 is copied before list 2 is appended, so neither of the controller's lists is
        // changed.
        List<Chess> chessEatenList = new List<Chess>(gameController.chessEatenList1);
        chessEatenList.AddRange(gameController.chessEatenList2);
        foreach (Chess chess in chessEatenList)
        {
            if (chess.Owner.isRed)
            {
                redChessCount[(int)chess.Type]--;
            }
            else
            {
                blackChessCount[(int)chess.Type]--;
            }
            unflipedChessCount--;
        }
        for (int x = 0; x < GameController.ROWS; x++)
        {
            for (int y = 0; y < GameController.COLUMNS; y++)
            {
                if (gameController.Grids[x, y].chess != null && gameController.Grids[x, y].chess.IsFlipped)
                {
                    if (gameController.Grids[x, y].chess.Owner.isRed)
                    {
                        redChessCount[(int)gameController.Grids[x, y].chess.Type]--;
                    }
                    else
                    {
                        blackChessCount[(int)gameController.Grids[x, y].chess.Type]--;
                    }
                    unflipedChessCount--;
                }
            }
        }

        // Red and black share one denominator, and every removal lowers a count and the
        // denominator together, so all 14 values sum to 1 while anything is hidden.
        for (int i = 1; i < 8; i++)
        {
            if (unflipedChessCount > 0) //not all chess is fliped
            {
                redChessFlipProbability[i] = (float)redChessCount[i] / unflipedChessCount;
                blackChessFlipProbability[i] = (float)blackChessCount[i] / unflipedChessCount;
            }
            else
            {
                // With nothing hidden, every probability is 0 instead of a division by zero.
                redChessFlipProbability[i] = 0;
                blackChessFlipProbability[i] = 0;
            }
        }
    }

    /// <summary>
    /// Scores how good it is to reveal targetChess's square by checking, for each of the 14
    /// possible colour and type outcomes, whether a revealed neighbour would clash with it.
    /// </summary>
    public void updateSafetyMark(Chess targetChess, Chess[] chess_p1, bool isRedPlayer)
    {

        // Slots 0–6 stand for a red piece of type i + 1 and slots 7–13 for a black one; a slot
        // turns false when that outcome, beside a revealed neighbour, would be captured as the
        // acting colour or could capture one of the acting colour's neighbours.
        bool[] isSafeList = new bool[14];
        bool isSafe = true;

        for (int i = 0; i < 7; i++)
        {
            isSafeList[i] = true;
            isSafeList[i + 7] = true;
            for (int d = 0; d < 4; d++)
            {
                // Only revealed neighbours count; hidden neighbours never make an outcome unsafe.
                if (chess_p1[d] != null && chess_p1[d].IsFlipped)
                {
                    if (isRedPlayer) //targetChess is red
                    {
                        // Because of the else-if, one neighbour marks at most one of the two slots
                        // for a type; the second case is tested only when the first fails.
                        if (IsEatableTypeForNearbyPosition(chess_p1[d].Type, (ChessType)(i+1))
                            && !chess_p1[d].Owner.isRed) // nearbyChess eats red chess
                        {
                            isSafeList[i] = false;
                            isSafe = false;
                        }
                        else if (IsEatableTypeForNearbyPosition((ChessType)(i + 1), chess_p1[d].Type)
                            && chess_p1[d].Owner.isRed) // red chess eats nearbyChess
                        {
                            isSafeList[i + 7] = false;
                            isSafe = false;
                        }
                    } else // targetChess is black
                    {
                        if (IsEatableTypeForNearbyPosition(chess_p1[d].Type, (ChessType)(i + 1)) 
                            && chess_p1[d].Owner.isRed) // red nearbyChess eats black chess
                        {
                            isSafeList[i + 7] = false;
                            isSafe = false;
                        }
                        else if (IsEatableTypeForNearbyPosition((ChessType)(i + 1), chess_p1[d].Type) 
                            && !chess_p1[d].Owner.isRed) // black chess eats nearbyChess
                        {
                            isSafeList[i] = false;
                            isSafe = false;
                        }
                    }
                }

            }
        }

        // Edges and corners lower the mark: 0.8 at the four corners, 0.9 elsewhere on the border,
        // 1 inside.
        float positionFactorForSafety = 1;
        if ((targetChess.GetX() == 0 && targetChess.GetY() == 0) 
            || (targetChess.GetX() == 0 && targetChess.GetY() == 7) 
            || (targetChess.GetX() == 3 && targetChess.GetY() == 0) 
            || (targetChess.GetX() == 3 && targetChess.GetY() == 7))
        {
            positionFactorForSafety = 0.8f;
        }
        else if (targetChess.GetX() == 0 || targetChess.GetX() == 3 || targetChess.GetY() == 0 || targetChess.GetY() == 7)
        {
            positionFactorForSafety = 0.9f;
        }
        int[][] chessFlipScore;
        if (isRedPlayer)
        {
            chessFlipScore = redChessFlipScore;
        }
        else
        {
            chessFlipScore = blackChessFlipScore;
        }
        if (isSafe)
        {
            // With no clash at all the square gets the flat top mark: 2000 inside, 1800 on an
            // edge, 1600 in a corner.
            chessFlipScore[targetChess.GetX()][targetChess.GetY()] += (int)Mathf.Round(2000 * positionFactorForSafety);
        } else
        {
            // Otherwise the mark is 1000 times the chance of a safe outcome. Example: safe
            // outcomes summing to 0.5 on an edge square give round(1000 × 0.5 × 0.9) = 450.
            float totalProbalityForSafety = 0;
            for (int i = 0; i < 14; i++)
            {
                if (isSafeList[i])
                {
                    if (i < 7)
                    {
                        // Slot i maps to red probability index i + 1, and slot i + 7 to black
                        // index i + 1.
                        totalProbalityForSafety += redChessFlipProbability[i+1];
                    } else
                    {
                        totalProbalityForSafety += blackChessFlipProbability[i + 1 - 7];
                    }
                } 
            }
            chessFlipScore[targetChess.GetX()][targetChess.GetY()] += (int) Mathf.Round(1000 * totalProbalityForSafety * positionFactorForSafety) ;
        }
    }

    /// <summary>
    /// Adds 2000 to a hidden square for each revealed opposing horse or car beside it, spending one
    /// unit of riskyFlipChess per such neighbour. Example: two such neighbours add 4000 and take
    /// the budget from 2 to 0; the budget is checked only before the call, so with 1 left two
    /// neighbours take it to -1.
    /// </summary>
    public void updateRiskyFlipMark(Chess targetChess, Chess[] chess_p1, bool isRedPlayer)
    {
        int[][] chessFlipScore;
        if (isRedPlayer)
        {
            chessFlipScore = redChessFlipScore;
        }
        else
        {
            chessFlipScore = blackChessFlipScore;
        }

        for (int d = 0; d < 4; d++)
        {
            if (chess_p1[d] != null && chess_p1[d].IsFlipped && chess_p1[d].Owner.isRed != isRedPlayer)
            {
                if (chess_p1[d].Type == ChessType.Horse || chess_p1[d].Type == ChessType.Car)
                {
                    chessFlipScore[targetChess.GetX()][targetChess.GetY()] += 2000;
                    riskyFlipChess -= 1;
                }
            }
        }
    }

    /// <summary>
    /// True while the risky budget remains and at most two king, general or elephant pieces are
    /// counted: the acting colour's revealed ones on the board plus every such piece in one
    /// captured list.
    /// </summary>
    public bool isNotFlippedMostLargeChess(bool isRedPlayer)
    {
        if (riskyFlipChess <= 0)
        {
            return false;
        }
        int val = 0;
        for (int x = 0; x < GameController.ROWS; x++)
        {
            for (int y = 0; y < GameController.COLUMNS; y++)
            {
                if (gameController.Grids[x, y].chess != null 
                    && gameController.Grids[x, y].chess.IsFlipped
                    && gameController.Grids[x, y].chess.Owner.isRed == isRedPlayer)
                {
                    if (gameController.Grids[x, y].chess.Type == ChessType.King
                        || gameController.Grids[x, y].chess.Type == ChessType.General
                        || gameController.Grids[x, y].chess.Type == ChessType.Elephant)
                    {
                        val += 1;
                    }
                }
            }
        }
        List<Chess> chessEatenList;
        // The list read depends on whether Players[0] has the other colour than the acting one
        // (then list 1, otherwise list 2); its entries are counted whatever their owner.
        if (gameController.Players[0].isRed != isRedPlayer)
        {
            chessEatenList = gameController.chessEatenList1;
        }
        else
        {
            chessEatenList = gameController.chessEatenList2;
        }
        foreach (Chess chess in chessEatenList)
        {
            if (chess.Type == ChessType.King
                || chess.Type == ChessType.General
                || chess.Type == ChessType.Elephant)
            {
                val += 1;
            }
        }

        // Example: a revealed own general plus a king in the chosen list gives 2, still true; a
        // third such piece makes it false.
        if (val <= 2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adjacent-capture rule between two types, ignoring colour: a cannon never captures by
    /// stepping, a soldier captures only soldier and king, a king captures all but soldier, and
    /// every other type captures types whose enum value is equal or lower, so two horses can
    /// capture each other.
    /// </summary>
    public bool IsEatableTypeForNearbyPosition(ChessType typeWillEat, ChessType typeToEat)
    {
        if (typeWillEat == ChessType.Cannon)
        {
            return false;
        } else if (typeWillEat == ChessType.Soldier)
        {
            if (typeToEat == ChessType.Soldier || typeToEat == ChessType.King) //soldier can eat other soldier or king
            {
                return true;
            } else
            {
                return false;
            }
        } else if(typeWillEat == ChessType.King)
        {
            if (typeToEat != ChessType.Soldier) //king cannot eat soldier
            {
                return true;
            } else
            {
                return false;
            }
        } else if ((int)typeWillEat >= (int)typeToEat)
        {
            return true;
        } 
        return false;
    }

    /// <summary>
    /// When the square holds a revealed cannon of the other colour, each hidden neighbour gains
    /// 1000 times the chance that a reveal shows an acting-colour piece above Cannon in type order.
    /// The (int) cast truncates, unlike the rounding in updateSafetyMark. Example: a chance of
    /// 0.257 adds 257.
    /// </summary>
    public void updateCannonScore(Chess targetChess, Chess[] chess_p1, bool isRedPlayer)
    {
        if (targetChess.Type == ChessType.Cannon && targetChess.IsFlipped && targetChess.Owner.isRed != isRedPlayer)
        {
            for (int d = 0; d < 4; d++)
            {
                if (chess_p1[d] != null && chess_p1[d].IsFlipped == false)
                {
                    if (isRedPlayer)
                    {
                        redChessFlipScore[chess_p1[d].GetX()][chess_p1[d].GetY()] += (int) (1000 * getTotalChessFlipProbability(true, ChessType.Cannon));
                    } else
                    {
                        blackChessFlipScore[chess_p1[d].GetX()][chess_p1[d].GetY()] += (int)(1000 * getTotalChessFlipProbability(false, ChessType.Cannon));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans every square in line with the chess at (chessToEatX, chessToEatY) for cannon-jump
    /// geometry, then zeroes, raises or records flip scores and capture moves. Only squares sharing
    /// x or y and at least two apart are examined; all others leave counter at 0 and are skipped.
    /// </summary>
    public void updateCannonFlipScore(int chessToEatX, int chessToEatY, bool isRedPlayer)
    {
        // Baseline on the real board for any capture that CASE 2 records.
        int oldScore = getMoveChessScore(null, isRedPlayer);
        Debug.Log(">>>>>>>>>>>>>>>>>>>> moved chess <<<<<<<<<<<<<<<<<<<<<<<<<" );
        Grid[,] grids = gameController.Grids;

        // Look for positions in line with this chess that have exactly one chess in between,
        // so that a cannon there could eat this chess.

        for (int m = 0; m < GameController.ROWS; m++)
        {
            for (int n = 0; n < GameController.COLUMNS; n++)
            {
                // Counts occupied squares strictly between the two ends, hidden or revealed alike;
                // a cannon jump needs exactly one.
                int counter = 0;
                if (chessToEatX == m)
                {
                    // Example: target y 5 and n 2 check y 3 and 4; one occupied square there gives
                    // counter 1.
                    if (chessToEatY - n >= 2)
                    {
                        for (int i = n+1; i < chessToEatY; i++)
                        {
                            if (grids[m,i].chess != null)
                            {
                                counter += 1;
                            }
                        }
                    } else if (chessToEatY - n <= -2)
                    {
                        for (int i = chessToEatY + 1; i < n; i++)
                        {
                            if (grids[m, i].chess != null)
                            {
                                counter += 1;
                            }
                        }
                    }
                } else if (chessToEatY == n)
                {
                    if (chessToEatX - m >= 2)
                    {
                        for (int i = m + 1; i < chessToEatX; i++)
                        {
                            if (grids[i, n].chess != null)
                            {
                                counter += 1;
                            }
                        }
                    }
                    else if (chessToEatX - m <= -2)
                    {
                        for (int i = chessToEatX + 1; i < m; i++)
                        {
                            if (grids[i, n].chess != null)
                            {
                                counter += 1;
                            }
                        }
                    }
                }
                if (counter == 1)
                {
                    // CASE 1:
                    // An opposing flipped cannon could eat this chess once it is flipped
                    // -> do not flip it
                    if (grids[m, n].chess != null && grids[m, n].chess.Type == ChessType.Cannon
                        && grids[m, n].chess.IsFlipped && grids[m, n].chess.Owner.isRed != grids[chessToEatX, chessToEatY].chess.Owner.isRed
                        && grids[chessToEatX, chessToEatY].chess != null && grids[chessToEatX, chessToEatY].chess.IsFlipped == false)
                    {
                        if (isRedPlayer)
                        {
                            // Setting, not adding, discards the safety, risky and cannon marks the
                            // first pass gave this square; a later call for another target can
                            // still raise it again through CASE 2 or CASE 3.
                            redChessFlipScore[chessToEatX][chessToEatY] = 0;
                        }
                        else
                        {
                            blackChessFlipScore[chessToEatX][chessToEatY] = 0;
                        }
                        // Returning ends the scan for this target and skips the closing log line;
                        // for a hidden target CASE 2 and CASE 3 cannot apply anyway.
                        return;
                    }

                    // CASE 2:
                    // This chess is the agent's flipped cannon and can jump to an opposing chess
                    // -> favour flipping that chess, or record the capture as a move
                    else if (grids[chessToEatX, chessToEatY].chess != null && grids[chessToEatX, chessToEatY].chess.Type == ChessType.Cannon
                        && grids[chessToEatX, chessToEatY].chess.Owner.isRed == isRedPlayer && grids[chessToEatX, chessToEatY].chess.IsFlipped
                        && grids[m, n].chess != null
                        && grids[m, n].chess.Owner.isRed != grids[chessToEatX, chessToEatY].chess.Owner.isRed)
                    {
                        // A hidden opposing piece at (m, n) gains 1000 times the acting colour's
                        // chance of a reveal above Horse in type order; a revealed one becomes a
                        // capture move instead.
                        if (grids[m, n].chess.IsFlipped == false)
                        {
                            if (isRedPlayer)
                            {
                                redChessFlipScore[m][n] += (int)(1000 * getTotalChessFlipProbability(true, ChessType.Horse));
                            } else
                            {
                                blackChessFlipScore[m][n] += (int)(1000 * getTotalChessFlipProbability(false, ChessType.Horse));
                            }
                        } else
                        {
                            // The capture is scored like any step: the cannon is placed at (m, n),
                            // replacing the captured piece in the simulated grid, and netScore is
                            // the change from the baseline.
                            PathData pathData = new PathData();
                            pathData.chess = grids[chessToEatX, chessToEatY].chess;
                            pathData.x = m;
                            pathData.y = n;
                            pathData.netScore = getMoveChessScore(pathData, isRedPlayer) - oldScore;
                            if (pathData.netScore > 0)
                            {
                                Debug.Log(">>>>>ACCETPED>>>>>>>Score Change: " + pathData.netScore + ">>>>>>>>>>>>> ACTION:" + pathData.chess.Type + " at (" + pathData.chess.GetX() + "," + pathData.chess.GetY() + ") move to (" + pathData.x + "," + pathData.y + ")");
                            } else
                            {
                                Debug.Log(">>>>>REJECTED>>>>>>>Score Change: " + pathData.netScore + ">>>>>>>>>>>>> ACTION:" + pathData.chess.Type + " at (" + pathData.chess.GetX() + "," + pathData.chess.GetY() + ") move to (" + pathData.x + "," + pathData.y + ")");
                            }

                            if (isRedPlayer)
                            {
                                // Appended after the one-step moves in the list updateAIAction
                                // created; getMoveChess sorts them all together.
                                redMoveChessActionList.Add(pathData);
                            } else
                            {
                                blackMoveChessActionList.Add(pathData);
                            }                                
                        }
                    }

                    // CASE 3:
                    // This chess is an opposing flipped chess and the unflipped chess here
                    // could turn out to be a cannon that eats it
                    if (grids[chessToEatX, chessToEatY].chess != null
                        && grids[chessToEatX, chessToEatY].chess.Type != ChessType.Cannon && grids[chessToEatX, chessToEatY].chess.IsFlipped
                        && grids[chessToEatX, chessToEatY].chess.Owner.isRed != isRedPlayer && grids[m, n].chess != null
                        && grids[m, n].chess.IsFlipped == false)
                    {
                        // This is an independent if: CASE 2 needs a cannon on the target square
                        // and CASE 3 excludes one, so at most one of them applies. It adds 1000
                        // times the acting colour's probability at index 2, truncated.
                        if (isRedPlayer)
                        {
                            redChessFlipScore[m][n] += (int)(1000 * redChessFlipProbability[2]);
                        } else
                        {
                            blackChessFlipScore[m][n] += (int)(1000 * blackChessFlipProbability[2]);
                        }
                    }
                }
            }
        }
        Debug.Log(">>>>>>>>>>>>>>>>>>>> moved chess ended <<<<<<<<<<<<<<<<<<<<<<<<<");
    }

    /// <summary>
    /// Sums one colour's reveal probabilities for every type index strictly above the given type.
    /// Example: for a type with index 3, indices 4 to 7 are added; the highest index adds nothing.
    /// </summary>
    public float getTotalChessFlipProbability(bool isRed, ChessType type = ChessType.Soldier)
    {
        float probability = 0;
        for (int i = 1; i < 8; i++)
        {
            if (i > (int) type)
            {
                if (isRed)
                {
                    probability += redChessFlipProbability[i];
                } else
                {
                    probability += blackChessFlipProbability[i];
                }
            }
        }
        return probability;
    }

    /// <summary>
    /// Evaluates a board from the acting colour's side as the sum of basic, threat and position
    /// scores over its revealed pieces, minus the same sum for the other colour. Null data
    /// evaluates the live board; otherwise a copy with data.chess moved to (data.x, data.y) is
    /// evaluated.
    /// </summary>
    public int getMoveChessScore(PathData data, bool isRedPlayer)
    {
        Grid[,] grids;
        if (data == null)
        {
            grids = gameController.Grids;
        }
        else
        {
            // The copy holds new Grid objects but the same Chess objects, so the live board keeps
            // its squares; the origin is emptied, and whatever stood on the destination is dropped
            // as captured.
            grids = new Grid[GameController.ROWS, GameController.COLUMNS];
            for (int x = 0; x < GameController.ROWS; x++)
            {
                for (int y = 0; y < GameController.COLUMNS; y++)
                {
                    Grid grid = new Grid();
                    if (x == data.chess.GetX() && y == data.chess.GetY())
                    {
                        grid.chess = null;
                    } else if (x == data.x && y == data.y)
                    {
                        grid.chess = data.chess;
                    } else
                    {
                        grid.chess = gameController.Grids[x, y].chess;
                    }
                    grid.x = x;
                    grid.y = y;
                    grids[x, y] = grid;
                }
            }
        }
 
        int redScore = 0;
        int blackScore = 0;
        for (int x = 0; x < GameController.ROWS; x++)
        {
            for (int y = 0; y < GameController.COLUMNS; y++)
            {
                Chess chess = grids[x, y].chess;
                // Hidden pieces add nothing to either side.
                if (chess != null && chess.IsFlipped)
                {
                    int basicScore = getBasicScore(chess, grids);
                    // getThreatScore is given the scan coordinates, while getBasicScore and
                    // getPositionScore read the chess's own GetX and GetY.
                    int threatScore = getThreatScore(chess, x, y, grids, isRedPlayer);
                    int positionScore = getPositionScore(chess);
                    string owner = "[BLACK]";
                    if (chess.Owner.isRed)
                    {
                        owner = "[ RED ]";
                    }
                    Debug.Log("** " + owner + " " + chess.Type + " at (" + x + "," + y + ") ^^^^^^^^^^ basicScore(" + basicScore + ") - threatScore(" + threatScore + ") - positionScore(" + positionScore + ")");
                    int finalScore = basicScore + threatScore + positionScore;
                    if (chess.Owner.isRed)
                    {
                        redScore += finalScore;
                    } else
                    {
                        blackScore += finalScore;
                    }
                }
            }
        }

        // Example: red 3000 and black 2600 give 400 when red acts and -400 when black acts.
        int giveNetScore = redScore - blackScore;
        if (!isRedPlayer)
        {
            giveNetScore *= -1;
        }
        Debug.Log("~~~~~ finalScore: " + giveNetScore + " ~~~~~");
        return giveNetScore;
    }

    /// <summary>
    /// Type value from getChessScore, halved with integer division (45 becomes 22) when no
    /// neighbour is open or capturable. Since off-board neighbours count as open, a piece on the
    /// border always keeps its full value.
    /// </summary>
    public int getBasicScore(Chess targetChess, Grid[,] grids)
    {      
        Chess nearbyChess_p1 = null;
        Chess nearbyChess_p2 = null;
        Chess nearbyChess_p3 = null;
        Chess nearbyChess_p4 = null;
        // Neighbours off the board stay null, and canMoveTo counts null as an open square.
        if (targetChess.GetX() + 1 <= 3)
        {
            nearbyChess_p2 = grids[targetChess.GetX() + 1, targetChess.GetY()].chess; //right        
        }
        if (targetChess.GetX() - 1 >= 0)
        {
            nearbyChess_p4 = grids[targetChess.GetX() - 1, targetChess.GetY()].chess; //left
        }
        if (targetChess.GetY() + 1 <= 7)
        {
            nearbyChess_p1 = grids[targetChess.GetX(), targetChess.GetY() + 1].chess; //down
        }
        if (targetChess.GetY() - 1 >= 0)
        {
            nearbyChess_p3 = grids[targetChess.GetX(), targetChess.GetY() - 1].chess; //up
        }
        int score = getChessScore(targetChess.Type);
        if (!canMoveTo(targetChess, nearbyChess_p1) 
            && !canMoveTo(targetChess, nearbyChess_p2) 
            && !canMoveTo(targetChess, nearbyChess_p3) 
            && !canMoveTo(targetChess, nearbyChess_p4) )
        {
            score = score / 2;
        }
        return score;
    }

    /// <summary>
    /// Combines a penalty for being capturable with a bonus for prey the piece can reach. The piece
    /// counts as threatened when a revealed neighbour can capture it, or when a revealed opposing
    /// cannon sits in line with exactly one piece between them.
    /// </summary>
    public int getThreatScore(Chess targetChess, int curX, int curY, Grid[,] grids, bool isRedPlayer)
    {
        int score = 0;
        bool isThreaten = false;

        Chess nearbyChess_p1 = null;
        Chess nearbyChess_p2 = null;
        Chess nearbyChess_p3 = null;
        Chess nearbyChess_p4 = null;
        if (curX + 1 <= 3)
        {
            nearbyChess_p2 = grids[curX + 1, curY].chess; //right        
        }
        if (curX - 1 >= 0)
        {
            nearbyChess_p4 = grids[curX - 1, curY].chess; //left
        }
        if (curY + 1 <= 7)
        {
            nearbyChess_p1 = grids[curX, curY + 1].chess; //down
        }
        if (curY - 1 >= 0)
        {
            nearbyChess_p3 = grids[curX, curY - 1].chess; //up
        }
        // canMoveTo returns false for a null mover, so empty and off-board neighbours never
        // threaten.
        if (canMoveTo(nearbyChess_p1, targetChess)
            || canMoveTo(nearbyChess_p2, targetChess)
            || canMoveTo(nearbyChess_p3, targetChess)
            || canMoveTo(nearbyChess_p4, targetChess))
        {
            isThreaten = true;
        }

        //Cannon threaten
        int gridX = curX; int gridY = curY;
        for (int cannonGridX = 0; cannonGridX < GameController.ROWS; cannonGridX++)
        {
            for (int cannonGridY = 0; cannonGridY < GameController.COLUMNS; cannonGridY++)
            {
                int counter = 0;
                // The cannon's colour is compared with the piece on (gridX, gridY) of the given
                // grid.
                if (grids[cannonGridX, cannonGridY].chess != null
                    && grids[cannonGridX, cannonGridY].chess.Type == ChessType.Cannon
                    && grids[cannonGridX, cannonGridY].chess.IsFlipped && grids[cannonGridX, cannonGridY].chess.Owner.isRed != grids[gridX, gridY].chess.Owner.isRed)
                {
                    if (gridX == cannonGridX)
                    {
                        if (gridY - cannonGridY >= 2)
                        {
                            for (int i = cannonGridY + 1; i < gridY; i++)
                            {
                                if (grids[cannonGridX, i].chess != null)
                                {
                                    counter += 1;
                                }
                            }
                        }
                        else if (gridY - cannonGridY <= -2)
                        {
                            for (int i = gridY + 1; i < cannonGridY; i++)
                            {
                                if (grids[cannonGridX, i].chess != null)
                                {
                                    counter += 1;
                                }
                            }
                        }
                    }
                    else if (gridY == cannonGridY)
                    {
                        if (gridX - cannonGridX >= 2)
                        {
                            for (int i = cannonGridX + 1; i < gridX; i++)
                            {
                                if (grids[i, cannonGridY].chess != null)
                                {
                                    counter += 1;
                                }
                            }
                        }
                        else if (gridX - cannonGridX <= -2)
                        {
                            for (int i = gridX + 1; i < cannonGridX; i++)
                            {
                                if (grids[i, cannonGridY].chess != null)
                                {
                                    counter += 1;
                                }
                            }
                        }
                    }
                    if (counter == 1)
                    {
                        isThreaten = true;
                    }
                }
            }
        }

        // A threatened piece of the acting colour costs twice its value, one of the other colour
        // only 0.2 of it, truncated. Example: a value of 600 gives -1200 or -120; the penalty
        // lowers that piece's side total, so a threatened opposing piece still helps the acting
        // colour, only by less.
        if (isThreaten)
        {
            float tempScore = getChessScore(targetChess.Type);
            if (targetChess.Owner.isRed == isRedPlayer)
            {
                tempScore *= -2;
            } else
            {
                tempScore *= -0.2f;
            }
            score = (int) tempScore;
        }

        //Target chess can eat other chess
        for (int x = 0; x < GameController.ROWS; x++)
        {
            for (int y = 0; y < GameController.COLUMNS; y++)
            {
                Chess chess_p1 = grids[x, y].chess;
                if (chess_p1 != null && chess_p1.IsFlipped 
                    && targetChess.Owner.isRed != chess_p1.Owner.isRed) //2 chesses are in different party
                {
                    // Bonus for each revealed opposing piece this type can capture: 50 divided by
                    // the path length, integer division. Example: length 1 adds 50 and length 3
                    // adds 16; no path (-1) adds nothing.
                    if (IsEatableTypeForNearbyPosition(targetChess.Type, chess_p1.Type)) //can go eat other chess
                    {
                        // A fresh list per target, since getBestFitDistanceList appends to the
                        // list it is given.
                        int distance = getBestFitDistance(new List<PathData>(), targetChess, chess_p1, curX, curY, grids);
                        if (distance > 0)
                        {
                            score += 50 / distance;
                        }
                    }
                }
            }
        }

        return score;
    }

    /// <summary>
    /// Looks up PositionScore by the chess's own coordinates.
    /// </summary>
    public int getPositionScore(Chess targetChess)
    {
        return PositionScore[targetChess.GetX()][targetChess.GetY()];
    }

    /// <summary>
    /// Maps a type to its ChessScore value; a type outside these seven cases scores 0.
    /// </summary>
    public int getChessScore(ChessType type)
    {
        switch (type)
        {
            case ChessType.Soldier:
                return (int)ChessScore.Soldier;
            case ChessType.Cannon:
                return (int)ChessScore.Cannon;
            case ChessType.Horse:
                return (int)ChessScore.Horse;
            case ChessType.Car:
                return (int)ChessScore.Car;
            case ChessType.Elephant:
                return (int)ChessScore.Elephant;
            case ChessType.General:
                return (int)ChessScore.General;
            case ChessType.King:
                return (int)ChessScore.King;
        } 
        return 0;
    }

    /// <summary>
    /// Path length to chess_E, counted as entries in the list getBestFitDistanceList builds (the
    /// start square included), or -1 when no path is found. With a clear straight path it equals
    /// the Manhattan distance: a target next door gives 1.
    /// </summary>
    public int getBestFitDistance(List<PathData> pathDataList, Chess chess_S, Chess chess_E, int curX, int curY, Grid[,] grids)
    {
        List<PathData> pList = getBestFitDistanceList(pathDataList, chess_S, chess_E, curX, curY, grids);
        if (pList != null)
        {
            return pList.Count;
        }
        return -1;
    }

    /// <summary>
    /// Greedy depth-first search from (curX, curY) toward chess_E: each call appends its own square
    /// to the shared list, tries the neighbours nearest the target first, and returns the list as
    /// soon as a neighbour is the target's square.
    /// </summary>
    public List<PathData> getBestFitDistanceList(List<PathData> pathDataList, Chess chess_S, Chess chess_E, int curX, int curY, Grid[,] grids)
    {
        // backPath is the square the search just came from, the only one it refuses to step
        // straight back into; longer loops are left to the depth cap.
        PathData backPath = null;
        if (pathDataList.Count > 0)
        {
            backPath = pathDataList[pathDataList.Count - 1];
        }

        PathData pathData = new PathData();
        pathData.x = curX;
        pathData.y = curY;
        pathData.distance = getManhattanDistance(pathData.x, pathData.y, chess_E.GetX(), chess_E.GetY());
        pathDataList.Add(pathData);

        List<PathData> nextPosList = new List<PathData>();
        //move to left
        if (curX > 0)
        {
            PathData nextPathData = new PathData();
            nextPathData.x = curX - 1;
            nextPathData.y = curY;
            nextPathData.distance = getManhattanDistance(nextPathData.x, nextPathData.y, chess_E.GetX(), chess_E.GetY());
            nextPosList.Add(nextPathData);
        }
        //move to up
        if (curY > 0)
        {
            PathData nextPathData = new PathData();
            nextPathData.x = curX;
            nextPathData.y = curY - 1;
            nextPathData.distance = getManhattanDistance(nextPathData.x, nextPathData.y, chess_E.GetX(), chess_E.GetY());
            nextPosList.Add(nextPathData);
        }
        //move to right
        if (curX < 3)
        {
            PathData nextPathData = new PathData();
            nextPathData.x = curX + 1;
            nextPathData.y = curY;
            nextPathData.distance = getManhattanDistance(nextPathData.x, nextPathData.y, chess_E.GetX(), chess_E.GetY());
            nextPosList.Add(nextPathData);
        }
        //move to down
        if (curY < 7)
        {
            PathData nextPathData = new PathData();
            nextPathData.x = curX;
            nextPathData.y = curY + 1;
            nextPathData.distance = getManhattanDistance(nextPathData.x, nextPathData.y, chess_E.GetX(), chess_E.GetY());
            nextPosList.Add(nextPathData);
        }

        // Nearest-first order makes the search greedy: the first path found is returned, not
        // necessarily the shortest.
        nextPosList.Sort(delegate (PathData data1, PathData data2)
        {
            return data1.distance.CompareTo(data2.distance);
        });
        
        foreach (PathData data in nextPosList)
        {
            // A neighbour at distance 0 is chess_E's own square, so the list so far is the path.
            if (data.distance == 0)
            {
                return pathDataList;
            }
            else if (data.distance == 1)
            {
                if (chess_E.GetX() == data.x && chess_E.GetY() == data.y)
                {
                    return pathDataList;
                }
            }
            if (backPath != null && backPath.x == data.x && backPath.y == data.y)
            {
                continue;
            }
            // Hidden pieces and the mover's own colour always block; a revealed opposing piece
            // blocks only when chess_E's type or that piece's type could capture the mover,
            // otherwise the search passes through it.
            if (grids[data.x, data.y].chess != null) //has another chess
            {
                if (grids[data.x, data.y].chess.IsFlipped == false)
                {
                    continue;
                }
                else if (grids[data.x, data.y].chess.IsFlipped && grids[data.x, data.y].chess.Owner.isRed == chess_S.Owner.isRed) //same party
                {
                    continue;
                }
                else if (grids[data.x, data.y].chess.IsFlipped && grids[data.x, data.y].chess.Owner.isRed != chess_S.Owner.isRed)
                {
                    if (IsEatableTypeForNearbyPosition(chess_E.Type, chess_S.Type) 
                        || IsEatableTypeForNearbyPosition(grids[data.x, data.y].chess.Type, chess_S.Type))
                    {
                        continue;
                    }
                }
            }
            // Depth cap: once the shared list holds more than 10 entries the branch gives up.
            // Entries from branches that returned null are never removed, so they count toward
            // this cap and toward the returned length.
            if (pathDataList.Count > 10)
            {
                return null;
            }
            List<PathData> tempPathDataList = getBestFitDistanceList(pathDataList, chess_S, chess_E, data.x, data.y, grids);
            if (tempPathDataList != null) //found solution
            {
                return tempPathDataList;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Sum of the x and y differences, used to order neighbours and to spot the target square.
    /// </summary>
    public int getManhattanDistance(int x1 , int y1, int x2, int y2)
    {
        return Mathf.Abs(x1 - x2) + Mathf.Abs(y1 - y2);
    }

    /// <summary>
    /// True when targetChess may step onto the square holding nearbyChess: the square is empty, or
    /// both are revealed, of different colours, and targetChess's type can capture. The nearbyChess
    /// null check comes first, so two nulls give true.
    /// </summary>
    public bool canMoveTo(Chess targetChess, Chess nearbyChess)
    {
        if (nearbyChess == null) //blank chess
        {
            return true;
        } 
        if (targetChess == null)
        {
            return false;
        }
        return (targetChess.IsFlipped && nearbyChess.IsFlipped && nearbyChess.Owner.isRed != targetChess.Owner.isRed
            && IsEatableTypeForNearbyPosition(targetChess.Type, nearbyChess.Type));
    }

    /// <summary>
    /// True as soon as any square holds a hidden piece; getAIAction uses it to tell whether
    /// flipping is still possible.
    /// </summary>
    public bool hasFlipChess()
    {
        Grid[,] grids = gameController.Grids;
        for (int x = 0; x < GameController.ROWS; x++)
        {
            for (int y = 0; y < GameController.COLUMNS; y++)
            {
                if (grids[x,y].chess != null && !grids[x,y].chess.IsFlipped)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
