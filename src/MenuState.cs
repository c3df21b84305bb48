/// <summary>
/// Names the two editor menu states, one for level packs and one for single levels.
/// </summary>
public enum MenuState {
	LevelPackEditor,
	LevelEditor
}
