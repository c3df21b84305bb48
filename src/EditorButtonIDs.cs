// GameUI.EditorAction handles 0-26; these values fall outside its switch on purpose,
// because Editor sends them every time the mouse enters the edit area (and CycleShowOtherElements on the t key).
public enum EditorButtonIDs {
	CycleShowOtherElements = 100,
	EditorPropertyScaleXMinus = 101,
	EditorPropertyScaleYMinus = 102,
	EditorPropertyScaleXPlus = 103,
	PreviousLevel = 104,
	NextLevel = 105
}
