/*
 * Draws the settings window with Unity's immediate-mode GUI, converting layout coordinates based
 * on a 1080-pixel-tall reference into screen pixels through S. Begin must run at the start of each
 * GUI pass. It recomputes Scale from the screen height, looks up the fonts once, and rebuilds
 * every GUIStyle only when the scale changes, so the primitives below always read styles sized for
 * the current screen. Shapes are painted by RoundRect, which draws only during Repaint events.
 * Clicks are caught by invisible GUI.Button calls laid over the same rectangles. Button, Toggle,
 * Slider and Choice return the resulting value or step.
 */
using System.Linq;
using UnityEngine;

namespace SapTweaks;

// Отрисовка окна SapTweaks: панели с латунной рамкой, шрифт Averia Serif Libre,
// выключатели, ползунок.
//
// Макет в опорных пикселях (опорная высота 1080): заголовок 62px, строки 25px, выключатель
// 38px, ползунок — трек 10px с круглой ручкой.
// Масштаб = высота экрана / 1080; координаты макета — через S(...).

/// <summary>Геометрия, цвета и примитивы отрисовки окна.</summary>
internal static class HubUi
{
	/// <summary>
	/// Ratio of screen height to 1080, floored at 0.5 by Begin; for example, a 720-pixel screen
	/// gives 0.667 and a 2160-pixel screen gives 2.
	/// </summary>
	public static float Scale { get; private set; } = 1f;
	public const float RefHeight = 1080f;

	/// <summary>
	/// Screen width in layout units, for placing things across the width; on a 1280x720 screen
	/// Scale is 0.667, so this returns 1920.
	/// </summary>
	public static float VirtualWidth => Screen.width / Scale;
	/// <summary>
	/// Shapes are painted only in Repaint events; Layout and input events skip them, because OnGUI
	/// runs several times per frame.
	/// </summary>
	private static bool Repaint => Event.current.type == EventType.Repaint;

	private static Font _serif;
	private static Font _serifBold;
	/// <summary>
	/// Set on the first search even if no font was found, so the scan over all loaded assets is not
	/// repeated each frame.
	/// </summary>
	private static bool _fontsSearched;
	private static Texture2D _knob;
	private static GUIStyle _sliderBg;
	private static GUIStyle _thumb;

	// Палитра.
	public static readonly Color Panel = new(0.075f, 0.066f, 0.052f, 0.95f);
	public static readonly Color Gold = new(0.86f, 0.71f, 0.42f);
	public static readonly Color GoldDim = new(0.52f, 0.42f, 0.27f);
	public static readonly Color TitleCol = new(0.72f, 0.49f, 0.16f);
	public static readonly Color HeaderCol = new(0.8f, 0.55f, 0.24f);
	public static readonly Color TextCol = new(0.87f, 0.84f, 0.78f);
	public static readonly Color StatusCol = new(0.47f, 0.44f, 0.39f);
	public static readonly Color DimText = new(0.52f, 0.49f, 0.43f);
	public static readonly Color ValueCol = new(0.55f, 0.47f, 0.34f);
	public static readonly Color BtnFill = new(0.15f, 0.13f, 0.1f, 1f);
	public static readonly Color BtnHover = new(0.21f, 0.18f, 0.13f, 1f);
	public static readonly Color BtnBorder = new(0.42f, 0.35f, 0.23f);
	public static readonly Color TrackCol = new(0.33f, 0.28f, 0.19f);
	public static readonly Color FillCol = new(0.84f, 0.71f, 0.43f);

	// --- Стили (пересоздаются при смене масштаба) ---
	public static GUIStyle TitleStyle, StatusStyle, HeaderStyle, LabelStyle, ValueStyle,
		HintStyle, FooterStyle, ButtonText, ButtonTextDim, IconText;
	/// <summary>
	/// Scale the current styles were built for; the initial -1 makes the first Begin build them.
	/// </summary>
	private static float _stylesScale = -1f;

	/// <summary> Готовит масштаб, шрифты и стили; курсор виден всегда. </summary>
	public static void Begin()
	{
		// Below 540 pixels of screen height the scale stops shrinking and stays at 0.5.
		Scale = Mathf.Max(0.5f, Screen.height / RefHeight);
		if (!_fontsSearched)
			FindFonts();
		// Rebuilding is skipped while the scale is unchanged, so styles are created once per
		// resolution rather than every frame.
		if (!Mathf.Approximately(_stylesScale, Scale))
			BuildStyles();
		// Repeated on every call, so the cursor stays unlocked and visible for as long as Begin
		// keeps being called.
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
	}

	/// <summary> Координаты макета (эталон 1080) → пиксели экрана. </summary>
	public static Rect S(Rect r) => new(r.x * Scale, r.y * Scale, r.width * Scale, r.height * Scale);

	// --- Примитивы ---

	/// <summary> Скруглённый прямоугольник с обводкой; радиус и толщина — в координатах макета. </summary>
	public static void RoundRect(Rect v, Color fill, float radius, Color border = default, float borderW = 0f)
	{
		if (!Repaint)
			return;
		var r = S(v);
		// The radius is scaled with the rect, and the same value goes to both draws so the fill
		// and the outline line up.
		var rr = radius * Scale;
		if (fill.a > 0f)
			GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, fill, 0f, rr);
		if (borderW > 0f && border.a > 0f)
			GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, border, Mathf.Max(1f, borderW * Scale), rr);
	}

	/// <summary> Двойная латунная рамка: внешняя линия и внутренний инсет 22 px. </summary>
	public static void Window(Rect v)
	{
		RoundRect(v, Panel, 26f, Gold, 4.5f);
		// The inner frame is inset 22 units on every side, hence 44 off width and height, and
		// Color.clear skips its fill so only the translucent gold line shows.
		RoundRect(new Rect(v.x + 22f, v.y + 22f, v.width - 44f, v.height - 44f),
			Color.clear, 16f, new Color(Gold.r, Gold.g, Gold.b, 0.35f), 1.5f);
	}

	public static void Label(Rect v, string text, GUIStyle style)
		=> GUI.Label(S(v), text, style);

	/// <summary> Кнопка-иконка (стрелка выбора); hover — подсветка рамки. </summary>
	public static bool IconButton(Rect v, string text)
	{
		var r = S(v);
		// Hover is tested against the scaled rect because mousePosition is in screen pixels.
		var hover = r.Contains(Event.current.mousePosition);
		RoundRect(v, hover ? BtnHover : BtnFill, 12f, hover ? Gold : BtnBorder, 2.5f);
		GUI.Label(r, text, IconText);
		// An unstyled button over the same rect takes the click after the frame and label are
		// drawn, adding no visuals of its own.
		return GUI.Button(r, GUIContent.none, GUIStyle.none);
	}

	/// <summary> Кнопка: заливка + бордюр; hover — подсветка; неактивная — без действия. </summary>
	public static bool Button(Rect v, string text, bool active)
	{
		var r = S(v);
		var hover = active && r.Contains(Event.current.mousePosition);
		RoundRect(v, hover ? BtnHover : BtnFill, 12f, hover ? GoldDim : BtnBorder, 2.5f);
		GUI.Label(r, text, active ? ButtonText : ButtonTextDim);
		// GUI.Button still consumes the click when inactive, but the result is masked so the
		// caller gets false.
		return GUI.Button(r, GUIContent.none, GUIStyle.none) && active;
	}

	/// <summary> Выключатель: квадрат 38px, залитый при включении. </summary>
	public static bool Toggle(Rect row, bool value, string label, bool enabled = true)
	{
		// The 38-unit box is centred vertically in the row.
		var ring = new Rect(row.x, row.y + (row.height - 38f) / 2f, 38f, 38f);
		if (value)
			RoundRect(ring, FillCol, 8f, GoldDim, 2f);
		else
			RoundRect(ring, BtnFill, 8f, GoldDim, 2f);
		// The label starts 20 units after the box, and its width subtracts 38 + 20 so it ends at
		// the row's right edge.
		Label(new Rect(ring.xMax + 20f, row.y, row.width - 58f, row.height), label, LabelStyle);
		// The whole row is clickable and a click returns the flipped value; when disabled, the
		// input value passes through unchanged.
		return enabled && GUI.Button(S(row), GUIContent.none, GUIStyle.none) ? !value : value;
	}

	/// <summary> Ползунок с подписью и значением справа. </summary>
	public static float Slider(Rect row, string label, float value, float min, float max, string valueText, bool enabled = true)
	{
		// Height of the slider hit area and of the knob, matching the 36 used for the thumb style.
		const float mark = 36f;
		// The row splits into 42% label, the track, a 24-unit gap and 12% value text; for example,
		// a 600-unit row gives a 252 label, a 72 value and a 252-unit track.
		var labelW = row.width * 0.42f;
		var valueW = row.width * 0.12f;
		Label(new Rect(row.x, row.y, labelW, row.height), label, LabelStyle);
		var track = new Rect(row.x + labelW, row.y + row.height / 2f - 5f, row.width - labelW - valueW - 24f, 10f);
		RoundRect(track, TrackCol, 5f);
		var t = Mathf.InverseLerp(min, max, value);
		// The fill is skipped at the minimum and otherwise kept at least 10 units wide so its
		// rounded ends still draw; for example, t = 0.5 on a 252-unit track fills 126.
		if (t > 0.001f)
			RoundRect(new Rect(track.x, track.y, Mathf.Max(10f, track.width * t), track.height), FillCol, 5f);
		// The invisible slider area extends half a knob past each end of the track, so the knob
		// centre can reach both ends.
		var area = new Rect(track.x - mark / 2f, row.y + row.height / 2f - mark / 2f, track.width + mark, mark);
		// GUI.enabled is saved and restored, so disabling this slider does not carry over to
		// controls drawn after it.
		var prev = GUI.enabled;
		GUI.enabled = prev && enabled;
		var result = GUI.HorizontalSlider(S(area), value, min, max, _sliderBg, _thumb);
		GUI.enabled = prev;
		Label(new Rect(row.xMax - valueW, row.y, valueW, row.height), valueText, ValueStyle);
		return result;
	}

	/// <summary> Выбор варианта стрелками: «стрелка <значение> стрелка». </summary>
	public static int Choice(Rect row, string label, string valueText)
	{
		Label(new Rect(row.x, row.y, row.width * 0.42f, row.height), label, LabelStyle);
		// The right 58% of the row, trimmed 2 units top and bottom, holds two square arrow buttons
		// of the zone's height, with the value field between them.
		var zone = new Rect(row.xMax - row.width * 0.58f, row.y + 2f, row.width * 0.58f, row.height - 4f);
		var step = 0;
		if (IconButton(new Rect(zone.x, zone.y, zone.height, zone.height), "<"))
			step = -1;
		if (IconButton(new Rect(zone.xMax - zone.height, zone.y, zone.height, zone.height), ">"))
			step = 1;
		// The field leaves a 10-unit gap beside each arrow, hence minus two heights and 20.
		var field = new Rect(zone.x + zone.height + 10f, zone.y, zone.width - zone.height * 2f - 20f, zone.height);
		RoundRect(field, BtnFill, 12f, BtnBorder, 2f);
		var center = new GUIStyle(LabelStyle) { alignment = TextAnchor.MiddleCenter };
		GUI.Label(S(field), valueText, center);
		// клик по полю значения = «дальше»
		if (step == 0 && GUI.Button(S(field), GUIContent.none, GUIStyle.none))
			step = 1;
		// Returns -1 for the left arrow, 1 for the right arrow or a field click, and 0 otherwise.
		return step;
	}

	/// <summary>
	/// Formats a multiplier with one or two decimals and a comma separator; for example, 1.5 gives
	/// "x1,5", 2 gives "x2,0" and 1.25 gives "x1,25".
	/// </summary>
	public static string Mult(float v) => "x" + v.ToString("0.0#").Replace('.', ',');

	// --- Внутреннее ---

	private static void FindFonts()
	{
		_fontsSearched = true;
		// Шрифты берём из загруженных ассетов игры.
		var fonts = Resources.FindObjectsOfTypeAll<Font>();
		// Tries the names in order and returns the first loaded font matching one, ignoring case,
		// or null if none match.
		Font Pick(params string[] names) => names
			.Select(n => fonts.FirstOrDefault(f => f != null && f.name.Equals(n, System.StringComparison.OrdinalIgnoreCase)))
			.FirstOrDefault(f => f != null);
		// Each weight falls back to the other, so one installed variant serves both styles.
		_serif = Pick("AveriaSerifLibre-Regular", "AveriaSerifLibre-Bold");
		_serifBold = Pick("AveriaSerifLibre-Bold", "AveriaSerifLibre-Regular");
		if (_serif == null)
			SapTweaksPlugin.Log.LogWarning("Шрифт AveriaSerifLibre не найден, используется стандартный");
	}

	private static void BuildStyles()
	{
		// Recorded first, so Begin does not rebuild again on the next frame.
		_stylesScale = Scale;
		TitleStyle = Style(_serifBold, 62, TitleCol, TextAnchor.MiddleCenter, FontStyle.BoldAndItalic);
		ValueStyle = Style(_serif, 22, ValueCol, TextAnchor.MiddleRight, FontStyle.Italic);
		HintStyle = Style(_serif, 20, ValueCol, TextAnchor.MiddleLeft, FontStyle.Italic);
		FooterStyle = Style(_serif, 20, ValueCol, TextAnchor.MiddleCenter, FontStyle.Italic);
		IconText = Style(_serifBold, 30, new Color(0.9f, 0.86f, 0.76f), TextAnchor.MiddleCenter, FontStyle.BoldAndItalic);
		// A null font makes Style fall back to the default skin font.
		StatusStyle = Style(null, 22, StatusCol, TextAnchor.MiddleLeft);
		HeaderStyle = Style(null, 32, HeaderCol, TextAnchor.MiddleLeft, FontStyle.Bold);
		LabelStyle = Style(null, 25, TextCol, TextAnchor.MiddleLeft);
		ButtonText = Style(null, 28, TextCol, TextAnchor.MiddleCenter, FontStyle.Bold);
		ButtonTextDim = Style(null, 28, DimText, TextAnchor.MiddleCenter, FontStyle.Bold);

		// Круглый латунный маркер ручки ползунка (рисуется один раз, переиспользуется).
		if (_knob == null)
			_knob = Circle(64, FillCol, new Color(0.6f, 0.49f, 0.28f));
		// The knob texture does not depend on scale, so it is kept across rebuilds and only these
		// two styles are resized.
		_sliderBg = new GUIStyle { fixedHeight = 36f * Scale };
		_thumb = new GUIStyle { fixedWidth = 36f * Scale, fixedHeight = 36f * Scale };
		// The same knob is used for normal, hover and active states, so it looks the same while
		// dragged.
		_thumb.normal.background = _thumb.hover.background = _thumb.active.background = _knob;
	}

	private static GUIStyle Style(Font font, int size, Color color, TextAnchor anchor, FontStyle style = FontStyle.Normal)
	{
		// Sizes are given in reference pixels and rounded after scaling (25 at scale 0.667 becomes
		// 17); with wrapping off and Overflow clipping, long text spills past its rect instead of
		// being cut.
		var s = new GUIStyle
		{
			font = font != null ? font : GUI.skin.font,
			fontSize = Mathf.RoundToInt(size * Scale),
			alignment = anchor,
			fontStyle = style,
			wordWrap = false,
			clipping = TextClipping.Overflow,
		};
		// One colour for all three states keeps labels unchanged on hover and press.
		s.normal.textColor = s.hover.textColor = s.active.textColor = color;
		return s;
	}

	/// <summary> Антиалиасный круг латунью с тёмным ободком. </summary>
	private static Texture2D Circle(int size, Color fill, Color rim)
	{
		var t = new Texture2D(size, size, TextureFormat.RGBA32, false)
		{
			filterMode = FilterMode.Bilinear,
			wrapMode = TextureWrapMode.Clamp,
		};
		// The radius stays one pixel inside the texture edge; for 64 it is 31.
		float radius = size / 2f - 1f;
		for (var y = 0; y < size; y++)
			for (var x = 0; x < size; x++)
			{
				// Distance from each pixel centre to the texture centre.
				var d = new Vector2(x + 0.5f - size / 2f, y + 0.5f - size / 2f).magnitude;
				// Pixels closer than 27 are pure fill and those from 28 outward are rim, with a
				// one-pixel blend between.
				var color = Color.Lerp(fill, rim, Mathf.Clamp01(d - (radius - 4f)));
				// Alpha is 1 up to d = 30.5 and 0 from d = 31.5, which antialiases the edge over
				// one pixel.
				color.a = Mathf.Clamp01(radius - d + 0.5f);
				t.SetPixel(x, y, color);
			}
		// Uploads the SetPixel changes so drawing uses the pixels written above.
		t.Apply();
		return t;
	}
}
