/// <summary>
/// Surface sound materials, as ShapeInfo carries them; DEFAULT is the only value.
/// </summary>
public enum eSoundMaterial {
	DEFAULT = 0,
}
