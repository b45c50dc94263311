/*
 * Lays out one month of day cells in a seven-column grid and marks today. CreateCalendar walks day
 * slots 1 to 31 and builds each real date. It asks getLocalPositionByWeek for a column from the
 * weekday and a row from a running week counter, then hands that position to the matching
 * DailyRewardCalendarDayController. Slots past the month's length are hidden, and the today
 * background and label are placed relative to today's cell. SetDayReSignedIn later passes a
 * re-sign to one cell, chosen by its day number.
 */
using UnityEngine;
using System;

public class CalendarController : MonoBehaviour {
	public float startX;
	public float startY;

	public float cellWidth = 60.0f;
	public float cellHeight = 40.0f;

	public GameObject todayBg;
	public UILabel lblToday;
	public UILabel lblMonth;

	public DailyRewardCalendarDayController[] dayControllerArr;

	/// <summary>
	/// dayControllerArr needs at least 31 entries. Days beyond the month's length are hidden, the others shown.
	/// dataStr is not read here.
	/// </summary>
	public void CreateCalendar(string dataStr, int totalDaysOfCurrentMonth, int year, int month, int currentDayOfMonth) {
		// Row index for the grid; it goes up after each Saturday, so the next Sunday starts a new
		// row. E.g. if day 1 is a Friday, days 1 and 2 sit in row 0 and day 3 (Sunday) opens row
		// 1.
		int weekCount = 0;
		for(int i = 0; i < 31; i++) {
			if(i < totalDaysOfCurrentMonth) {
				DateTime day = new DateTime(year, month, i+1);
				
				Vector3 newDayPosition = getLocalPositionByWeek(day.DayOfWeek.ToString(), weekCount);
				dayControllerArr[i].gameObject.SetActive(true);
				dayControllerArr[i].Init(day.Day, currentDayOfMonth, newDayPosition);
				if(i+1 == currentDayOfMonth) {
					// This runs after Init, so the cell's localPosition is already the new one;
					// today's background sits 2 units and its label 25 units above that cell.
					todayBg.transform.localPosition = new Vector3(dayControllerArr[i].transform.localPosition.x,
					                                              dayControllerArr[i].transform.localPosition.y + 2f,
					                                              dayControllerArr[i].transform.localPosition.z );
					lblToday.transform.localPosition = new Vector3(dayControllerArr[i].transform.localPosition.x,
					                                               dayControllerArr[i].transform.localPosition.y + 25f,
					                                               dayControllerArr[i].transform.localPosition.z );
				}

				if(day.DayOfWeek.ToString() == "Saturday") {
					weekCount++;
				}
			}
			else {
				dayControllerArr[i].gameObject.SetActive(false);
			}
		}

		// Month names come from localization keys built from the 1-based month number, e.g.
		// "month_3".
		lblMonth.text = Localization.Get( "month_" + month );
	}

	/// <summary>
	/// The column is the weekday counted from Sunday (0) to Saturday (6) times cellWidth, and each
	/// row drops by cellHeight. E.g. with the default 60 by 40 cells, a Wednesday in row 2 lands at
	/// (startX + 180, startY - 80). Any unmatched string falls into the Saturday column.
	/// </summary>
	private Vector3 getLocalPositionByWeek(string week, int _row) {
		float dayLocalY = 0f;

		dayLocalY = startY - (_row * cellHeight);

		switch(week) {
		case "Sunday": 
			return new Vector3 ( startX, dayLocalY, 0f);
		case "Monday":
			return new Vector3 ( startX + cellWidth * 1, dayLocalY, 0f);
		case "Tuesday": 
			return new Vector3 ( startX + cellWidth * 2, dayLocalY, 0f);
		case "Wednesday": 
			return new Vector3 ( startX + cellWidth * 3, dayLocalY, 0f);
		case "Thursday": 
			return new Vector3 ( startX + cellWidth * 4, dayLocalY, 0f);
		case "Friday": 
			return new Vector3 ( startX + cellWidth * 5, dayLocalY, 0f);
		default:
			return new Vector3 ( startX + cellWidth * 6, dayLocalY, 0f);
		}
	}

	/// <summary>
	/// daySigned is 1-based, so the array index is daySigned - 1.
	/// </summary>
	public void SetDayReSignedIn(int daySigned) {
		if(daySigned - 1 < dayControllerArr.Length) {
			DailyRewardCalendarDayController dayController = dayControllerArr[daySigned - 1];
			if(dayController != null) {
				dayController.ReSignedIn();
			}
		}
	}
}
