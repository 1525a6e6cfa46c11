/// <summary>
/// Collision shape kinds; BOX is only another name for RECTANGLE, with the same value 1.
/// </summary>
public enum ShapeType {
	CIRCLE = 0,
	RECTANGLE = 1,
	BOX = RECTANGLE,
	LOOP = 2,
}
