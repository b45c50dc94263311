/*
 * Shows a row of captured-piece slots for one side and marks slots as pieces of a type are taken.
 * SetChess activates the panel and, for player index 0 or 1, colours every slot's marker label and
 * picks each sprite from its piece type, using "_b_s" names for 0 and "_r_s" names for 1.
 * ChessDead then flags the first slot of a given type that is not yet flagged and shows its
 * marker. Repeated captures of one type therefore use up that type's slots in array order.
 */
using System;
using UnityEngine;

public class ChessEatenController : MonoBehaviour
{

    /// <summary>
    /// Array order decides which slot of a type ChessDead marks first.
    /// </summary>
    public ChessEatenChess[] chessEatenChess;

    /// <summary>
    /// Any index other than 0 or 1 still activates the panel but leaves every slot unchanged; null
    /// slots are skipped.
    /// </summary>
    public void SetChess(int playerIndex)
    {
        gameObject.SetActive(true);
        if (chessEatenChess != null)
        {
            switch (playerIndex)
            {
                case 0:
                    for (int i = 0; i < chessEatenChess.Length; i++)
                    {
                        if (chessEatenChess[i] != null)
                        {
                            // Each slot's ImgX must carry a UILabel, because the result of
                            // GetComponent is used directly.
                            chessEatenChess[i].ImgX.GetComponent<UILabel>().color = Color.red;
                            // A type outside the seven cases keeps whatever sprite the slot
                            // already had.
                            switch (chessEatenChess[i].Type)
                            {
                                case ChessType.King:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_7_b_s";
                                    break;
                                case ChessType.General:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_6_b_s";
                                    break;
                                case ChessType.Elephant:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_5_b_s";
                                    break;
                                case ChessType.Car:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_4_b_s";
                                    break;
                                case ChessType.Horse:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_3_b_s";
                                    break;
                                case ChessType.Soldier:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_1_b_s";
                                    break;
                                case ChessType.Cannon:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_2_b_s";
                                    break;
                            }
                        }
                    }
                    break;
                case 1:

                    for (int i = 0; i < chessEatenChess.Length; i++)
                    {
                        if (chessEatenChess[i] != null)
                        {
                            // Player 1 uses the same number per type as player 0, with a black
                            // marker and "_r_s" names instead.
                            chessEatenChess[i].ImgX.GetComponent<UILabel>().color = Color.black;
                            switch (chessEatenChess[i].Type)
                            {
                                case ChessType.King:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_7_r_s";
                                    break;
                                case ChessType.General:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_6_r_s";
                                    break;
                                case ChessType.Elephant:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_5_r_s";
                                    break;
                                case ChessType.Car:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_4_r_s";
                                    break;
                                case ChessType.Horse:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_3_r_s";
                                    break;
                                case ChessType.Soldier:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_1_r_s";
                                    break;
                                case ChessType.Cannon:
                                    chessEatenChess[i].uiSprite.spriteName = "chess_2_r_s";
                                    break;
                            }
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Example: with two Soldier slots, the first call marks slot A, the second marks slot B, and a
    /// third call finds no unflagged slot and changes nothing. This method does not null-check the
    /// array or its entries as SetChess does.
    /// </summary>
    public void ChessDead(ChessType type)
    {
        for (int i = 0; i < chessEatenChess.Length; i++)
        {
            // The isDeath test makes sure each slot is counted once, and the return stops the loop
            // at the first match.
            if (type == chessEatenChess[i].Type && !chessEatenChess[i].isDeath)
            {
                chessEatenChess[i].isDeath = true;
                chessEatenChess[i].ImgX.gameObject.SetActive(true);
                return;
            }
        }
    }


}
