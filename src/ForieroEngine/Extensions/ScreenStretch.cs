/*
 * Lists the stretch modes: none, width, height, both, or fit to width or height.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace ForieroEngine.Extensions {
	public enum ScreenStretch {
		None,
		Width,
		Height,
		Both,
		FitToWidth,
		FitToHeight
	}
}
