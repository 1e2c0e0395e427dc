/*
 * Backs the media browser by holding the media list, four tag lists exposed as dependency
 * properties, the current sort rule, and a preview-button flag that stops guide audio when
 * cleared. SearchWithSelectedTags narrows all valid clips from App.MediaManager by singer group,
 * language, type and genre tags in that order, then by words in the name. It returns the matching
 * media together with the tags still selectable at each level. MediaComparer orders MediaInfo by
 * one SortType and breaks ties with the other types in ascending order. After
 * ConnectUpdateViewModel, main view model updates and observer notifications are forwarded as
 * UpdateViewEvent calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;
using System.Windows;

using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VMM;

//*
//* Define additional namespace for this file
//*
using Ralleria.VOCALOID.VOCALOID5;


namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
//***************************************************************************************/
//
//	class MediaViewModel
//
//***************************************************************************************/
public class MediaViewModel : DependencyObject
{

//*
//*	Define properties
//*
public static readonly DependencyProperty IsCheckedPreviewButtonProperty =
	DependencyProperty.Register("IsCheckedPreviewButton", typeof(bool), typeof(MediaViewModel),
		new PropertyMetadata(true, (DependencyObject d, DependencyPropertyChangedEventArgs e) => {
		// Changes made before the audio engine exists are ignored; only a change to false acts,
		// and turning the flag back on starts nothing here.
		if(App.AudioEngine == null) {
			return;
		}
		if(!(bool)e.NewValue) {
			App.AudioEngine.StopGuideAudio();
		}
	}));
public static readonly DependencyProperty MediaInsertKeySelectedIndexProperty =
	DependencyProperty.Register("MediaInsertKeySelectedIndex", typeof(int), typeof(MediaViewModel));
/// <summary>
/// The List created in this metadata is one default instance shared by every MediaViewModel that
/// has not set the property; the same holds for the three tag lists below.
/// </summary>
public static readonly DependencyProperty SingerGroupsTagListProperty =
	DependencyProperty.Register("SingerGroupsTagList", typeof(List<string>), typeof(MediaViewModel),
		new PropertyMetadata(new List<string>()));
public static readonly DependencyProperty LanguageTagListProperty =
	DependencyProperty.Register("LanguageTagList", typeof(List<string>), typeof(MediaViewModel),
		new PropertyMetadata(new List<string>()));
public static readonly DependencyProperty TypeTagListProperty =
	DependencyProperty.Register("TypeTagList", typeof(List<string>), typeof(MediaViewModel),
		new PropertyMetadata(new List<string>()));
public static readonly DependencyProperty GenreTagListProperty =
	DependencyProperty.Register("GenreTagList", typeof(List<string>), typeof(MediaViewModel),
		new PropertyMetadata(new List<string>()));

public static string PreviewFile
{
	get { return "preview.wav"; }
}

//
//	Media key range and offset constants
//
const int MediaKeyMin = -6;
/// <summary>
/// KeyOffset moves an offset that falls outside MediaKeyMin..MediaKeyMax by MediaKeyCoef toward
/// that range.
/// </summary>
const int MediaKeyMax = 6;
const int MediaKeyCoef = 12;

//
//	Union viewmodel
//
public UpdateViewModelDelegate UpdateViewModel = null;

//
//	Event observer
//
public event UpdateViewEventHandler UpdateViewEvent;


//
//	Media sort rule type
//
public enum SortType
{
	/// <summary>
	/// Declaration order matters: AllSortTypes follows it, and MediaComparer uses it as the
	/// tie-break sequence.
	/// </summary>
	Name = 0,
	Key,
	Tempo,
	Type,
	Vendor
};


public enum SortOrder
{
	Asc = 0,
	Desc,
}


public struct SortRule
{
	public SortType		Type;	// SortType
	public SortOrder	Order;	// SortOrder
};


//
//	Media List
//
public List<MediaInfo> MediaList { get; set; } = new List<MediaInfo>();


//
//	Tag List
//
public List<string> SingerGroupsTagList {
	get { return (List<string>)GetValue(SingerGroupsTagListProperty); }
	set { SetValue(SingerGroupsTagListProperty, value); }
}

public List<string> LanguageTagList {
	get { return (List<string>)GetValue(LanguageTagListProperty); }
	set { SetValue(LanguageTagListProperty, value); }
}

public List<string> TypeTagList {
	get { return (List<string>)GetValue(TypeTagListProperty); }
	set { SetValue(TypeTagListProperty, value); }
}

public List<string> GenreTagList {
	get { return (List<string>)GetValue(GenreTagListProperty); }
	set { SetValue(GenreTagListProperty, value); }
}



/// <summary>
/// Unknown tag types give null, which SortTagList treats as nothing to sort.
/// </summary>
public List<string> TagTypeToTagList(TagType tagType)
{
	switch (tagType)
	{
		case TagType.kSingerGroup:	return SingerGroupsTagList;
		case TagType.kLanguage:	return LanguageTagList;
		case TagType.kType:	return TypeTagList;
		case TagType.kGenre:	return GenreTagList;
		default:	return null;
	}
}


//
//	View model shared properties
//
public bool IsCheckedPreviewButton
{
	get { return (bool)GetValue(IsCheckedPreviewButtonProperty); }
	set { SetValue(IsCheckedPreviewButtonProperty, value); }
}

public int MediaInsertKeySelectedIndex
{
	get { return (int)GetValue(MediaInsertKeySelectedIndexProperty); }
	set { SetValue(MediaInsertKeySelectedIndexProperty, value); }
}



//
//	Whole sort types
//
public static SortType[] AllSortTypes
{
	get
	{ 
		// Enum.GetValues returns a SortType[] typed as Array, so the cast succeeds; each call
		// builds a new array in declaration order.
		Array tmpVal = Enum.GetValues(typeof(SortType));
		
		
			
		return (SortType[])tmpVal;
	}
}


//
//	Sort direction
//
public SortRule Rule;



/* =============================================================================
	MediaViewModel.MediaViewModel()

	Constructor
============================================================================= */
public MediaViewModel()
{
	Rule.Type = SortType.Name;
	Rule.Order = SortOrder.Asc;
}


public void ConnectUpdateViewModel(MainViewModel mainVM)
{
	if (mainVM == null)
	{
		return;
	}

	UpdateViewModel = mainVM.UpdateViewModel;
	// A null mainVM leaves both the delegate and the subscription unchanged; each successful call
	// adds another subscription.
	mainVM.UpdateViewModelEvent += UpdateViewModelChanged;
}




public void UpdateViewNotified(UpdateViewTypeFlag typeFlags)
{
	if (UpdateViewEvent != null)
	{
		UpdateViewEvent(this, typeFlags, null, null);
	}
}


public static void SortMediaListWithRule(List<MediaInfo> mediaList, SortRule sortRule)
{
	// Sorts the caller's list in place; the comparer reads the maximum tempo once, when it is
	// created.
	MediaComparer comparer = new MediaComparer(sortRule);
	mediaList.Sort(comparer);
}



/* =============================================================================
	MediaViewModel.UpdateViewModelChanged()

	Notify view update
============================================================================= */
void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
{

	if (kind == UpdateViewModelKind.UpdateObserver && addition != null)
	{
		var observer = addition as WIVSMUpdateObserver;
		if (observer != null)
		{
			// OnUpdateObserverNotified forwards each of this observer's notifications as
			// UpdateViewEvent calls with the Model flag.
			observer.Notified += OnUpdateObserverNotified;
		}
	}
	if(kind == UpdateViewModelKind.Sequence)
	{
		// Listeners receive the Sequence flag first and InitializeMediaView second, as two
		// separate calls.
		UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Sequence, null, null);
			
		UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.InitializeMediaView, null, null);
	}
	

}



void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs args)
{
	if (UpdateViewEvent != null)
	{
		UpdateViewEvent(this, UpdateViewTypeFlag.Model, args, null);		
	}
}


/* =============================================================================
	MediaViewModel.CreateTagLists()

	Create and update tag lists
============================================================================= */
bool CreateTagLists()
{
	// Without a media manager no tag list is touched and false is returned.
	var clipEnumerator = App.MediaManager?.AllClipEnumerator();
	if (clipEnumerator == null)
	{
		return false;
	}

	// This is a deferred query, so each of the four builders below enumerates clipEnumerator
	// again, skipping clips whose Filter is null.
	IEnumerable<Filter> filters = clipEnumerator
		.Where(clip => clip.Filter != null)
		.Select(clip => clip.Filter);

	if (filters == null)
	{
		return false;
	}

	//
	//	Update tag lists
	//
	SingerGroupsTagList.Clear();
	// Each old list is emptied before a newly built list is assigned, so the property ends up
	// holding a new instance.
	SingerGroupsTagList = CreateSingerGroupsTagList(filters);
	LanguageTagList.Clear();
	LanguageTagList = CreateLanguageTagList(filters);
	TypeTagList.Clear();
	TypeTagList = CreateTypeTagList(filters);
	GenreTagList.Clear();
	GenreTagList = CreateGenreTagList(filters);

	return true;
}


static List<string> CreateSingerGroupsTagList(IEnumerable<Filter> filters)
{
	// The HashSet uses default case-sensitive equality, so "Pop" and "pop" remain two tags, which
	// the sort then places together.
	HashSet<string> tagSet = new HashSet<string>();
	foreach (Filter filter in filters)
	{
		foreach (string g in filter.SingerGroupEnumerator())
		{
			tagSet.Add(g);
		}
	}

	var sortedList = new List<string>(tagSet);
	sortedList.Sort(StringComparer.OrdinalIgnoreCase);

	return sortedList;
}

static List<string> CreateLanguageTagList(IEnumerable<Filter> filters)
{
	HashSet<string> tagSet = new HashSet<string>();
	foreach (Filter filter in filters)
	{
		foreach (int language in filter.LanguageEnumerator())
		{
			// Language IDs arrive as ints and are named through LanguageInfo; IDs with a null or
			// empty name are left out.
			string str = LanguageInfo.GetLanguageString((VSMLanguageID)language);
			if (!string.IsNullOrEmpty(str))
			{
				tagSet.Add(str);
			}
		}
	}

	var sortedList = new List<string>(tagSet);
	sortedList.Sort(StringComparer.OrdinalIgnoreCase);

	return sortedList;
}

static List<string> CreateTypeTagList(IEnumerable<Filter> filters)
{
	HashSet<string> tagSet = new HashSet<string>();
	foreach (Filter filter in filters)
	{
		foreach (string type in filter.TypeEnumerator())
		{
			tagSet.Add(type);
		}
	}

	var sortedList = new List<string>(tagSet);
	sortedList.Sort(StringComparer.OrdinalIgnoreCase);

	return sortedList;
}

static List<string> CreateGenreTagList(IEnumerable<Filter> filters)
{
	HashSet<string> tagSet = new HashSet<string>();
	foreach (Filter filter in filters)
	{
		foreach (string genre in filter.GenreEnumerator())
		{
			tagSet.Add(genre);
		}
	}

	var sortedList = new List<string>(tagSet);
	sortedList.Sort(StringComparer.OrdinalIgnoreCase);

	return sortedList;
}


public List<Clip> GetAllClipFiles(MediaManager mediaManager)
{
	// Returns null when no manager is given; otherwise a list of every clip at the time of the
	// call.
	return mediaManager?.AllClipEnumerator().ToList();
}


static List<MediaInfo> GetMediaList(MediaManager mediaManager)
{
	List<MediaInfo> mediaList = new List<MediaInfo>();

	if (mediaManager != null)
	{
		foreach (Clip clip in mediaManager.AllClipEnumerator())
		{
			MediaInfo info = new MediaInfo(clip);
			// Clips that fail IsValid are never listed or searched.
			if (info.IsValid())
			{
				mediaList.Add(info);
			}
		}
	}

	return mediaList;
}


/* =============================================================================
	MediaViewModel.SearchWithSelectedTags()

	Refine by selected tags
============================================================================= */
public MediaViewModel.SearchResult SearchWithSelectedTags(List<MediaTagSet> selectedTags, string text)
{
	// For each tag type, visibleTags collects the tags carried by media that pass every earlier
	// level.
	List<MediaTagSet> visibleTags = MediaTagSet.CreateMediaTagSets();

	string[] words = new string[0];
	if (text != null)
	{
		// Worked example: "Pop Rock " with a full-width space becomes "pop rock", then
		// ["pop","rock"], and each word must appear in the lowercased name. Repeated spaces yield
		// empty words, and empty text yields one empty word; either matches any non-empty name.
		text = text.ToLower();
		text = text.Replace("　", " ");		// replace from Japanese double byte space to single byte space
		text = text.Trim();					// remove heading and trailing space

		words = text.Split(' ');
	}

	List<MediaInfo> allMedia = GetMediaList(App.MediaManager);

	List<MediaTagSet> selectedVisibleTags = MediaTagSet.CreateMediaTagSets();

	//
	//	Create singer sources and refine media list with singer
	//
	foreach (var media in allMedia)
	{
		visibleTags[(int)TagType.kSingerGroup].UnionWith(media.Filter);
	}
	// Singer groups are the top level, so their selection is used unchanged, while each later
	// level keeps only selected tags still visible under the levels above it.
	selectedVisibleTags[(int)TagType.kSingerGroup] = selectedTags[(int)TagType.kSingerGroup];

	//
	//	Create language sources and refine media list with language
	//
	foreach (var media in allMedia)
	{
		if (selectedVisibleTags[(int)TagType.kSingerGroup].Match(media.Filter))
		{
			visibleTags[(int)TagType.kLanguage].UnionWith(media.Filter);
		}
	}
	// Selected languages that no singer-compatible media carries are dropped here, so they do not
	// constrain the type and genre levels.
	selectedVisibleTags[(int)TagType.kLanguage] = selectedTags[(int)TagType.kLanguage].IntersectionWith(visibleTags[(int)TagType.kLanguage]);

	//
	//	Create type sources and refine
	//
	foreach (var media in allMedia)
	{
		if (selectedVisibleTags[(int)TagType.kSingerGroup].Match(media.Filter) &&
			selectedVisibleTags[(int)TagType.kLanguage].Match(media.Filter))
		{
			visibleTags[(int)TagType.kType].UnionWith(media.Filter);
		}
	}
	selectedVisibleTags[(int)TagType.kType] = selectedTags[(int)TagType.kType].IntersectionWith(visibleTags[(int)TagType.kType]);

	//
	//	Create genre source and refine
	//
	foreach (var media in allMedia)
	{
		if (selectedVisibleTags[(int)TagType.kSingerGroup].Match(media.Filter) &&
			selectedVisibleTags[(int)TagType.kLanguage].Match(media.Filter) &&
			selectedVisibleTags[(int)TagType.kType].Match(media.Filter))
		{
			visibleTags[(int)TagType.kGenre].UnionWith(media.Filter);
		}
	}
	selectedVisibleTags[(int)TagType.kGenre] = selectedTags[(int)TagType.kGenre].IntersectionWith(visibleTags[(int)TagType.kGenre]);


	// A media item survives only if it matches the narrowed selection of every tag type and its
	// name contains every search word.
	List<MediaInfo> media2 = allMedia.Where(media =>
	{
		foreach (TagType tagType in MediaTag.AllTagTypes)
		{
			if (!selectedVisibleTags[(int)tagType].Match(media.Filter))
				return false;
		}

		// With null text, words is empty, so no name test runs and unnamed media can pass.
		if (words.Length > 0)
		{
			foreach (string word in words)
			{
				if (string.IsNullOrEmpty(media.Name) || !media.Name.ToLower().Contains(word))
				{
					return false;
				}
			}
		}
		return true;
	}).ToList();


	// selectedVisibleTags is used only for filtering and is not returned.
	return new SearchResult { visibleMediaList = media2, visibleTags = visibleTags };
}



/* =============================================================================
	MediaViewModel.SortTagList()
	
	Sort tags
============================================================================= */
public void SortTagList(TagType tagType, SortOrder sortOrder)
{
	var tagList = TagTypeToTagList(tagType);
	if (tagList == null)
	{
		return;
	}

	// Descending is an ascending sort followed by Reverse, so both orders use the same
	// case-insensitive ordinal comparison on the list in place.
	switch (sortOrder)
	{
	case SortOrder.Asc:
		tagList.Sort(StringComparer.OrdinalIgnoreCase);
		break;
	case SortOrder.Desc:
		tagList.Sort(StringComparer.OrdinalIgnoreCase);
		tagList.Reverse();
		break;
	}
}



/* =============================================================================
	MediaViewModel.PasteClipToTrack()

	Paste clip to track
============================================================================= */
public void PasteClipToTrack(Clip clip)
{
	// If any link from the main window to the track editor view model is missing, the clip is not
	// pasted and nothing reports it.
	var mainWindow = Application.Current?.MainWindow as MainWindow;
	var trackEditorDiv =  mainWindow?.xTrackEditorDiv;
	var vm = trackEditorDiv?.DataContext as TrackEditorDiv.TrackEditorViewModel;

	if(vm != null) {
		vm.PasteClipToTrack(clip);
	}
}

/// <summary>
/// Computes the signed shift between the combo box selection and the clip's key, both taken as
/// values matching MediaDivision.PopupParameterList.
/// </summary>
public int KeyOffset(Key clipKey)
{
	// Without the main window or combo box, or for a clip with Key.None, no shift is applied.
	var selectKeyComboBox =  (Application.Current?.MainWindow as MainWindow)?.xMediaDiv?.xMediaInsertKeyComboBox;
	if(selectKeyComboBox == null || clipKey == Key.None) {
		return 0;
	}

	// A selected value of 0 always yields 0, whatever the clip key.
	var comboBoxVal = (int)selectKeyComboBox.SelectedValue;
	if(comboBoxVal == 0)
	{
		return 0;
	}

	// A clip key not found in PopupParameterList counts as 0.
	int ClipKeyVal = 0;
	foreach(var pair in MediaDivision.PopupParameterList) {
		if(pair.Key == clipKey) {
			ClipKeyVal = pair.Value;
			break;
		}
	}

	// Worked example: selection 11 and clip value 2 give 9, which is above 6, so the result is
	// 9-12 = -3. Selection 1 and clip 10 give -9, which is below -6, so the result is -9+12 = 3.
	int offset = comboBoxVal - ClipKeyVal;

	if(offset < MediaKeyMin) {
		offset += MediaKeyCoef;
	}
	else if(offset > MediaKeyMax) {
		offset -= MediaKeyCoef;
	}

	return offset;
}

//***************************************************************************************/
//
//	class MediaComparer
//
//***************************************************************************************/
public class MediaComparer : IComparer<MediaInfo>
{
// member data
private SortRule	_sortRule;
/// <summary>
/// Used to push clips with tempo 0 past every real tempo when sorting ascending.
/// </summary>
private int			_maxTempoValue;


/* =============================================================================
	MediaViewModel.MediaComparer.MediaComparer()

	Constructor
============================================================================= */
public MediaComparer(SortRule sortRule)
{
	_sortRule = sortRule;
	// Falls back to 99900 when there is no main view model or sequence.
	_maxTempoValue = (Application.Current?.MainWindow?.DataContext as MainViewModel)?.Sequence?.GetMaxTempoValue() ?? 99900;
}


/* =============================================================================
	MediaViewModel.MediaComparer.Compare()

	Compare comparer classes
============================================================================= */
int IComparer<MediaInfo>.Compare(MediaInfo infoL, MediaInfo infoR)
{
	// With a Tempo rule and two clips of equal tempo, Name, Key, Type and Vendor decide in turn,
	// each ascending whatever the rule's order; the loop stops at the first nonzero result.
	int val = PrimitiveCompare(_sortRule, infoL, infoR);

	// If first comparison with sort rule equals compare result with all sort type.
	foreach(SortType type in AllSortTypes)
	{
		if(val != 0) {
			break;
		}

		if(_sortRule.Type != type)
		{
			SortRule rule = new SortRule{Type = type, Order = SortOrder.Asc};
			val = PrimitiveCompare(rule, infoL, infoR);
		}
	}

	return val;
}


int PrimitiveCompare(SortRule rule, MediaInfo infoL, MediaInfo infoR)
{
	int val = 0;

	switch (rule.Type)
	{
	case SortType.Name:
		// NullCompare puts a null name first before the sign flip, so in descending order null
		// names move last.
		if(!NullCompare(infoL.Name, infoR.Name, ref val)) {
			val = string.Compare(infoL.Name, infoR.Name, StringComparison.OrdinalIgnoreCase);
		}
		break;
	case SortType.Key:
		// Key.None is mapped past the last key when ascending and to 0 when descending; after
		// the sign flip it lands last in both orders.
		int offset = rule.Order == SortOrder.Asc ? Enum.GetValues(typeof(Key)).Length : 0;
		Key keyL = infoL.PartKey == Key.None ? (Key)offset : infoL.PartKey;
		Key keyR = infoR.PartKey == Key.None ? (Key)offset : infoR.PartKey;
		val = keyL - keyR;
		break;
	case SortType.Tempo:
		// Worked example with the 99900 fallback: ascending, tempos 12000 and 0 give 12000-99901 <
		// 0, so the tempo-less clip goes last. Descending maps 0 to 0, and 12000-0 is negated
		// below, which again places it last.
		int max = rule.Order == SortOrder.Asc ? _maxTempoValue + 1 : 0;
		int tempL = infoL.PartTempo == 0 ? max : infoL.PartTempo;
		int tempR = infoR.PartTempo == 0 ? max : infoR.PartTempo;
		val = tempL - tempR;
		break;
	case SortType.Type:
		if(!NullCompare(infoL.Type, infoR.Type, ref val)) {
			val = string.Compare(infoL.Type, infoR.Type, StringComparison.OrdinalIgnoreCase);
		}
		break;
	case SortType.Vendor:	// Clips without vendor are placed after clips with vendor in both orders.
		Func<string, string, SortOrder, string> ordered = (strL, strR, order) =>
		{
			var l = strL ?? "";
			var r = strR ?? "";
			// Ascending, an empty vendor becomes the other side's vendor plus a space, which sorts
			// just after it: "" versus "Acme" compares "Acme " with "Acme". Two empty vendors both
			// become " " and tie, while descending keeps "", which the sign flip moves last.
			return order == SortOrder.Desc || l.Length > 0 ? l : r + " ";
		};
		string vendorL = ordered(infoL.Vendor, infoR.Vendor, rule.Order);
		string vendorR = ordered(infoR.Vendor, infoL.Vendor, rule.Order);

		val = string.Compare(vendorL, vendorR, StringComparison.OrdinalIgnoreCase);
		break;
	}

	if(rule.Order == SortOrder.Desc) {
		// Negates every type's result, including NullCompare's.
		val *= -1;
	}

	return val;
}

/// <summary>
/// When either side is null, sets val and returns true: both null are equal, a null left is smaller
/// and a null right is larger. Otherwise returns false and leaves val for the caller.
/// </summary>
bool NullCompare(string lhs, string rhs, ref int val)
{
	if(lhs == null)
	{
		val = rhs == null ? 0 : -1;
		return true;
	}

	if(rhs == null) {
		val = 1;
		return true;
	}

	return false;
}

}	// class MediaComparer



//***************************************************************************************/
//
//	struct SearchResult
//	
//***************************************************************************************/
public struct SearchResult
{
	/// <summary>
	/// Media passing every tag level and the text search.
	/// </summary>
	public List<MediaInfo>		visibleMediaList;
	/// <summary>
	/// Indexed by (int)TagType; holds the tags available at each level of the cascade.
	/// </summary>
	public List<MediaTagSet>	visibleTags;
}



}	// class MediaViewModel
}	// namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
