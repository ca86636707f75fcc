/*
 * Answers whether a single token is one of a fixed, lowercase English word list held in a private
 * hash set. The set is built once by the static initializer on first use of the class. Nothing
 * changes it afterwards, since only Contains reads it. Lookups compare ordinally, so case matters,
 * and the caller has to lowercase a token before asking. The list mixes function words, common
 * verbs, nouns, adjectives, colors, number words, weekdays, months and media terms. It includes
 * short forms such as vid, pic and cam, so those fragments also count as words.
 */
namespace MpcHcVideoEditor.Services;

/// <summary>
/// Bundled English word list for recognizing dictionary-word tokens in
/// filenames.
///
/// Intentionally small and professional-content-leaning (no profanity, no
/// slang).
/// </summary>
public static class EnglishWords
{
    /// <summary>
    /// Returns true only when the exact string is in the set, with an ordinal comparison and no
    /// stemming or trimming. For example, "clips" matches because the plural is listed, "Clips"
    /// does not because of the capital letter, and "editing" does not because only "edit" and
    /// "edits" appear. The single letters "a" and "i" are entries, so a one-letter token of either
    /// kind counts as a word. A null argument goes to HashSet.Contains, which returns false because
    /// no null entry is ever added. Each call is an average constant-time hash lookup.
    /// </summary>
    public static bool Contains(string word) => Set.Contains(word);

    /// <summary>
    /// StringComparer.Ordinal compares characters one by one with no culture rules or case folding,
    /// which is why every entry is written in lowercase. Several words appear more than once, such
    /// as "ride", "video", "final", "glass", "paper", "egg", "fly" and "show". The collection
    /// initializer calls HashSet.Add for each item, and Add just returns false for a repeat, so
    /// duplicates neither throw nor change any lookup. The static readonly field is assigned when
    /// the class is initialized, before the first call to Contains can read it, so its place below
    /// Contains in the source has no effect.
    /// </summary>
    private static readonly HashSet<string> Set = new(StringComparer.Ordinal)
    {
        // articles / prepositions / conjunctions
        "a","an","the","and","or","but","if","of","to","in","on","at","by","for",
        "from","with","into","onto","over","under","above","below","up","down","out",
        "off","about","after","before","between","during","through","across","around",
        "near","than","then","so","as","not","no","yes","nor","yet","per","via",
        // pronouns
        "i","me","my","mine","we","us","our","ours","you","your","yours",
        "he","him","his","she","her","hers","it","its","they","them","their",
        "this","that","these","those","who","whom","whose","what","which","when",
        "where","why","how","all","any","some","each","every","both","few","many",
        "more","most","other","others","same","such","own","none","one","ones",
        // common verbs
        "be","am","is","are","was","were","been","being",
        "have","has","had","do","does","did","done",
        "go","goes","going","went","gone","come","comes","came",
        "get","gets","got","make","makes","made","take","takes","took","taken",
        "see","sees","saw","seen","know","knows","knew","think","want","use","uses",
        "used","find","found","give","gives","gave","tell","told","work","works",
        "call","calls","try","tries","ask","need","needs","feel","feels","become",
        "leave","leaves","put","mean","means","keep","keeps","let","lets","begin",
        "seem","help","talk","turn","turns","start","starts","show","shows","hear",
        "play","plays","run","runs","move","moves","live","lives","believe","bring",
        "happen","write","writes","sit","sits","stand","lose","pay","pays","meet",
        "meets","include","continue","set","sets","learn","change","changes","lead",
        "leads","watch","follow","stop","stops","create","speak","read","reads",
        "spend","grow","open","opens","walk","win","wins","teach","offer","wait",
        "serve","die","dies","send","sends","build","stay","fall","cut","cuts",
        "reach","remain","sell","sells","sale","buy","save","saves","pass","fail",
        "load","mix","mixes","ride","rides","roll","rolls","jump","dance","sing",
        "sings","laugh","cry","cries","fight","fights","touch","taste","smell",
        "wear","wears","hold","holds","pull","pulls","push","pushes","throw","catch",
        "drop","drops","break","breaks","burn","burns","blow","shine","swim","fly",
        "flies","drive","drives","ride","rest","sleep","wake","eat","eats","drink",
        "cook","clean","cleans","wash","fix","fixes","paint","draw","print","prints",
        "share","shares","like","likes","hate","hates",
        "miss","misses","wish","hope","hopes","care","cares","mind","minds",
        "note","notes",
        // nouns — common
        "time","times","year","years","people","way","ways","day","days","man","men",
        "thing","things","woman","women","life","child","children","world","school",
        "state","states","family","student","group","groups","country","problem",
        "hand","hands","part","parts","place","places","case","cases","week","weeks",
        "company","system","program","question","government","number","numbers",
        "night","nights","point","points","home","water","room","rooms","mother",
        "area","areas","money","story","stories","fact","facts","month","months",
        "lot","lots","right","rights","study","book","books","eye",
        "eyes","job","jobs","word","words","business","issue","issues","side","sides",
        "kind","kinds","head","heads","house","service","friend","friends","father",
        "power","hour","hours","game","games","line","lines","end","ends","member",
        "law","laws","car","cars","city","name","names","team","teams","minute",
        "minutes","idea","ideas","kid","kids","body","back","parent","face",
        "faces","level","levels","office","door","doors","health","person",
        "art","arts","war","wars","history","party","parties","result","results",
        "morning","reason","reasons","research","girl","girls",
        "guy","guys","moment","air","teacher","force","education","foot","feet","boy",
        "boys","age","ages","college","interest","death","course","someone",
        "experience","class","classes","control","field","fields","role","roles",
        "rate","rates","heart","hearts","leader","light","lights","voice","voices",
        "wife","police","price","prices","report","reports","decision","son","sons",
        "view","views","love","road","roads","arm","arms","difference","value",
        "values","building","action","actions","model","models","season","seasons",
        "society","tax","taxes","director","position","player","players","record",
        "records","paper","papers","space","ground","form","forms","event","events",
        "matter","center","centre","couple","site","sites","project","activity",
        "star","stars","table","tables","court","shot","shots","list","lists",
        "bank","banks","animal","animals","sun","moon","sea","seas","sky","fire",
        "ice","snow","rain","wind","tree","trees","rock","rocks","sand","river",
        "lake","hill","hills","farm","farms","beach","island","mountain","forest",
        "garden","park","parks","street","town","village","church","hotel","bar",
        "bars","club","clubs","store","shop","shops","market","food","bread","meat",
        "fish","milk","wine","beer","tea","coffee","sugar","salt","rice","egg","eggs",
        "fruit","apple","orange","lemon","pan","pot","cup","cups","plate","glass",
        "knife","fork","spoon","chair","bed","wall","walls","floor","roof","window",
        "windows","key","keys","lock","box","boxes","bag","bags","hat","shoe","shoes",
        "dress","shirt","coat","ring","rings","gift","gifts","toy","toys","ball",
        "balls","bike","boat","boats","train","plane","bus","truck","ship","ships",
        "machine","engine","motor","tool","tools","metal","glass","stone","wood",
        "paper","cloth","skin","hair","blood","bone","bones","nose","mouth","ear",
        "ears","tooth","teeth","leg","legs","knee","finger","dog","dogs","cat","cats",
        "bird","birds","horse","cow","pig","sheep","bear","bears","lion","wolf",
        "mouse","snake","bee","bees","ant","fly","flies","egg","nest","wing","wings",
        "tail",
        // media-helpful
        "video","videos","vid","vids","audio","image","images","photo","photos","picture","pictures","pic","pics",
        "clip","clips","scene","scenes","track","tracks","sound","sounds","screen",
        "camera","cam","cams","frame","frames","film","films","movie","movies","show",
        "shows","episode","series","season","part","disc","disk","file",
        "files","folder","data","demo","intro","outro","test","tests",
        "draft","copy","copies","edit","edits","raw","final","master","mix",
        "remix","trailer","preview","sample","backup","archive","temp","misc","other",
        "new","old","best","better","worst","worse","good","bad","great","top","hot",
        "cold","warm","cool","big","small","large","little","long","short","high",
        "low","tall","deep","wide","narrow","fast","slow","quick","easy","hard","soft",
        "strong","weak","light","dark","bright","clear","clean","dirty","full","empty",
        "open","closed","free","busy","ready","sure","true","false","real","total",
        "normal","general","natural","central","local","social",
        "special","personal","original","capital","mental","moral","oral","rural",
        "vital","legal","final","simple","double","triple","single","multi","super",
        "mini","major","minor","main","extra","plus","basic","public","private",
        "secret","active","direct","exact","perfect","complete","entire","whole",
        "half","first","second","third","last","next","final","early","late","young",
        "fresh","wild","quiet","loud","nice","fine","pretty","beautiful",
        "ugly","funny","serious","famous","popular","important","possible",
        // colors
        "red","blue","green","black","white","gray","grey","gold","silver","pink",
        "purple","brown","yellow","rose","violet",
        // numbers as words
        "zero","one","two","three","four","five","six","seven","eight","nine","ten",
        "eleven","twelve","twenty","thirty","forty","fifty","hundred","thousand","million",
        "billion",
        // weekdays
        "monday","tuesday","wednesday","thursday","friday","saturday","sunday",
        // months
        "january","february","march","april","may","june","july","august","september",
        "october","november","december",
        // common nouns likely seen in filenames
        "sin","mar","son","once","dime","mesa","sierra","plaza","patio","media",
        "solo","piano","radio","studio","video","arena","drama","data","era","idea",
        "opera","panda","pasta","pizza","salsa","soda","sofa",
        "taco","vista","zone","menu","cafe","chef","genre","ballet","beret","debut",
        "elite","fiance","garage","image","machine","mirage","montage","nature","page",
        "phase","phrase","plus","police","prime","pure","rare","route","scene",
        "science","service","signal","silence","simple","site","size","sort","sport",
        "square","stable","style","suite","table","terrible","theatre","title","ton",
        "tour","train","transport","type","union","unique","unit","usage","vague","verse",
        "version","veto","visa","vision","visit","vote","voyage"
    };
}
