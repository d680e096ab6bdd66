/*
 * Supplies the outfit feature's interface words and splits a use of a barber into a tap or a timed
 * hold. Loc matches a fixed key list to per-language word arrays by index. It adds each word to
 * the game's Localization under a prefixed key and keeps its own copy for Get, which loads again
 * whenever the selected language differs from the one last loaded. A Harmony postfix on
 * SetupLanguage also loads them again. A prefix on Barber.Interact sends every call through
 * BarberHold: a press is recorded, the outfit window opens once held calls pass the configured
 * time, and Update replays a short press as a normal interaction with Bypass set so the prefix
 * lets it through. A postfix on GetHoverText adds the hold hint when the local player is close
 * enough.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace TALTATO.VanityOutfit;

#region Strings

// Localization is keyed per language. The words of the selected language are pushed through the
// game's own Localization.AddWord, and are loaded again whenever the selected language changes.
internal static class Loc
{
    /// <summary>
    /// Order is the contract: entry i of every translation array is the word for Keys[i], and Slot
    /// relies on indices 3 to 6 being helmet, chest, legs and cape in that order.
    /// </summary>
    internal static readonly string[] Keys =
        {"title", "hover", "hide", "slot_helmet", "slot_chest", "slot_legs", "slot_cape",
         "save", "select", "delete", "confirm", "hidden", "preset", "empty",
         "name_topic", "hide_belt", "home", "real_gear", "has_light", "ctx_helm"};

    // Per language, one value per key above. `{0}` is a filled argument.
    private static readonly Dictionary<string, string[]> Translations = new Dictionary<string, string[]>
    {
    {"English", new[]{"Outfit","Hold: Outfit","Hide","Helmet","Chest","Legs","Cape","Save","Wear","Delete","Sure?","Hidden","Preset {0}","Empty","Outfit name","Hide {0}","Home","Real equipment","Emits light: not usable in outfits","Contextual headgear"}},
    {"Swedish", new[]{"Utstyrsel","Håll: Utstyrsel","Dölj","Hjälm","Bröst","Ben","Mantel","Spara","Ta på","Radera","Säker?","Dold","Förval {0}","Tom","Namn på utstyrsel","Dölj {0}","Hemma","Verklig utrustning","Avger ljus: kan inte användas i utstyrslar","Situationsanpassad hjälm"}},
    {"French", new[]{"Tenue","Maintenir : Tenue","Masquer","Casque","Torse","Jambes","Cape","Enregistrer","Porter","Supprimer","Sûr ?","Masqué","Préréglage {0}","Vide","Nom de la tenue","Masquer {0}","Maison","Équipement réel","Émet de la lumière : inutilisable dans une tenue","Casque contextuel"}},
    {"Italian", new[]{"Outfit","Tieni premuto: Outfit","Nascondi","Elmo","Petto","Gambe","Mantello","Salva","Indossa","Elimina","Sicuro?","Nascosto","Preset {0}","Vuoto","Nome outfit","Nascondi {0}","Casa","Equipaggiamento reale","Emette luce: non usabile negli outfit","Elmo contestuale"}},
    {"German", new[]{"Outfit","Halten: Outfit","Verbergen","Helm","Brust","Beine","Umhang","Speichern","Anziehen","Löschen","Sicher?","Verborgen","Vorlage {0}","Leer","Name des Outfits","{0} verbergen","Zuhause","Echte Ausrüstung","Leuchtet: nicht für Outfits nutzbar","Kontextabhängiger Helm"}},
    {"Spanish", new[]{"Atuendo","Mantener: Atuendo","Ocultar","Casco","Pecho","Piernas","Capa","Guardar","Vestir","Borrar","¿Seguro?","Oculto","Preajuste {0}","Vacío","Nombre del atuendo","Ocultar {0}","Casa","Equipo real","Emite luz: no se puede usar en atuendos","Casco contextual"}},
    {"Russian", new[]{"Облик","Удерживать: Облик","Скрыть","Шлем","Грудь","Ноги","Плащ","Сохранить","Надеть","Удалить","Точно?","Скрыто","Набор {0}","Пусто","Название облика","Скрыть {0}","Дом","Настоящая экипировка","Излучает свет: нельзя использовать в облике","Шлем по ситуации"}},
    {"Romanian", new[]{"Ținută","Ține apăsat: Ținută","Ascunde","Coif","Piept","Picioare","Mantie","Salvează","Îmbracă","Șterge","Sigur?","Ascuns","Set {0}","Gol","Numele ținutei","Ascunde {0}","Acasă","Echipament real","Emite lumină: nu poate fi folosit în ținute","Coif contextual"}},
    {"Bulgarian", new[]{"Облекло","Задръж: Облекло","Скрий","Шлем","Гърди","Крака","Наметало","Запази","Облечи","Изтрий","Сигурен?","Скрито","Комплект {0}","Празно","Име на облеклото","Скрий {0}","Вкъщи","Истинска екипировка","Излъчва светлина: не може да се ползва в облекла","Шлем според мястото"}},
    {"Macedonian", new[]{"Облека","Задржи: Облека","Скриј","Шлем","Гради","Нозе","Наметка","Зачувај","Облечи","Избриши","Сигурно?","Скриено","Комплет {0}","Празно","Име на облеката","Скриј {0}","Дома","Вистинска опрема","Емитува светлина: не може да се користи во облека","Шлем според местото"}},
    {"Finnish", new[]{"Asu","Pidä pohjassa: Asu","Piilota","Kypärä","Rinta","Jalat","Viitta","Tallenna","Pue päälle","Poista","Varma?","Piilotettu","Asu {0}","Tyhjä","Asun nimi","Piilota {0}","Koti","Todellinen varustus","Hohtaa valoa: ei käytettävissä asuissa","Tilannekohtainen kypärä"}},
    {"Danish", new[]{"Påklædning","Hold: Påklædning","Skjul","Hjelm","Bryst","Ben","Kappe","Gem","Tag på","Slet","Sikker?","Skjult","Sæt {0}","Tom","Navn på påklædning","Skjul {0}","Hjemme","Rigtigt udstyr","Udsender lys: kan ikke bruges i outfits","Situationsbestemt hjelm"}},
    {"Norwegian", new[]{"Antrekk","Hold: Antrekk","Skjul","Hjelm","Bryst","Bein","Kappe","Lagre","Ta på","Slett","Sikker?","Skjult","Sett {0}","Tom","Navn på antrekk","Skjul {0}","Hjemme","Ekte utstyr","Gir lys: kan ikke brukes i antrekk","Situasjonsbestemt hjelm"}},
    {"Icelandic", new[]{"Klæðnaður","Haltu inni: Klæðnaður","Fela","Hjálmur","Bringa","Fætur","Skikkja","Vista","Klæðast","Eyða","Viss?","Falið","Sett {0}","Tómt","Heiti klæðnaðar","Fela {0}","Heima","Raunverulegur búnaður","Gefur frá sér ljós: ekki hægt að nota í klæðnaði","Hjálmur eftir aðstæðum"}},
    {"Turkish", new[]{"Kıyafet","Basılı tut: Kıyafet","Gizle","Miğfer","Göğüs","Bacak","Pelerin","Kaydet","Giy","Sil","Emin misin?","Gizli","Set {0}","Boş","Kıyafet adı","{0} öğesini gizle","Ev","Gerçek teçhizat","Işık yayar: kıyafetlerde kullanılamaz","Duruma göre miğfer"}},
    {"Lithuanian", new[]{"Apranga","Laikyti: Apranga","Slėpti","Šalmas","Krūtinė","Kojos","Apsiaustas","Išsaugoti","Apsivilkti","Ištrinti","Tikrai?","Paslėpta","Rinkinys {0}","Tuščia","Aprangos pavadinimas","Slėpti {0}","Namai","Tikra ekipuotė","Skleidžia šviesą: negalima naudoti aprangoje","Situacinis šalmas"}},
    {"Czech", new[]{"Oblečení","Podržet: Oblečení","Skrýt","Helma","Hruď","Nohy","Plášť","Uložit","Obléct","Smazat","Jistě?","Skryto","Sada {0}","Prázdné","Název oblečení","Skrýt {0}","Doma","Skutečná výstroj","Vyzařuje světlo: nelze použít v oblečení","Helma podle situace"}},
    {"Hungarian", new[]{"Öltözet","Tartsd lenyomva: Öltözet","Elrejt","Sisak","Mellvért","Lábvért","Köpeny","Mentés","Felvétel","Törlés","Biztos?","Rejtett","Szett {0}","Üres","Öltözet neve","{0} elrejtése","Otthon","Valódi felszerelés","Fényt bocsát ki: öltözékben nem használható","Helyzetfüggő sisak"}},
    {"Slovak", new[]{"Oblečenie","Podržať: Oblečenie","Skryť","Prilba","Hruď","Nohy","Plášť","Uložiť","Obliecť","Zmazať","Isto?","Skryté","Sada {0}","Prázdne","Názov oblečenia","Skryť {0}","Doma","Skutočná výstroj","Vyžaruje svetlo: nedá sa použiť v oblečení","Prilba podľa situácie"}},
    {"Polish", new[]{"Strój","Przytrzymaj: Strój","Ukryj","Hełm","Tors","Nogi","Peleryna","Zapisz","Załóż","Usuń","Na pewno?","Ukryte","Zestaw {0}","Pusty","Nazwa stroju","Ukryj {0}","Dom","Prawdziwy ekwipunek","Emituje światło: nie można użyć w stroju","Hełm zależny od miejsca"}},
    {"Dutch", new[]{"Outfit","Ingedrukt houden: Outfit","Verbergen","Helm","Borst","Benen","Cape","Opslaan","Aantrekken","Wissen","Zeker?","Verborgen","Set {0}","Leeg","Naam van outfit","{0} verbergen","Thuis","Echte uitrusting","Geeft licht: niet bruikbaar in outfits","Contextuele helm"}},
    {"Portuguese_European", new[]{"Traje","Manter premido: Traje","Ocultar","Elmo","Peito","Pernas","Capa","Guardar","Vestir","Apagar","Certeza?","Oculto","Conjunto {0}","Vazio","Nome do traje","Ocultar {0}","Casa","Equipamento real","Emite luz: não pode ser usado em trajes","Elmo contextual"}},
    {"Portuguese_Brazilian", new[]{"Visual","Segurar: Visual","Ocultar","Capacete","Peito","Pernas","Capa","Salvar","Vestir","Excluir","Certeza?","Oculto","Conjunto {0}","Vazio","Nome do visual","Ocultar {0}","Casa","Equipamento real","Emite luz: não pode ser usado em trajes","Capacete contextual"}},
    {"Chinese", new[]{"外观","长按：外观","隐藏","头盔","胸甲","腿甲","披风","保存","穿戴","删除","确定？","已隐藏","预设 {0}","空","外观名称","隐藏{0}","居家","真实装备","会发光：无法用于外观","情境头盔"}},
    {"Chinese_Trad", new[]{"外觀","長按：外觀","隱藏","頭盔","胸甲","腿甲","披風","儲存","穿戴","刪除","確定？","已隱藏","預設 {0}","空","外觀名稱","隱藏{0}","居家","真實裝備","會發光：無法用於外觀","情境頭盔"}},
    {"Japanese", new[]{"衣装","長押し：衣装","非表示","頭","胴","脚","マント","保存","着用","削除","本当に？","非表示","プリセット{0}","空き","衣装名","{0}を非表示","自宅","実際の装備","光を放つ：コーデには使えません","状況に応じた頭装備"}},
    {"Korean", new[]{"외형","길게 누르기: 외형","숨기기","투구","상의","하의","망토","저장","착용","삭제","확실한가요?","숨김","프리셋 {0}","비어 있음","외형 이름","{0} 숨기기","집","실제 장비","빛을 냄: 외형에 사용할 수 없음","상황별 투구"}},
    {"Hindi", new[]{"पोशाक","दबाए रखें: पोशाक","छिपाएँ","हेलमेट","छाती","पैर","लबादा","सहेजें","पहनें","हटाएँ","पक्का?","छिपा हुआ","प्रीसेट {0}","खाली","पोशाक का नाम","{0} छिपाएँ","घर","असली उपकरण","रोशनी देता है: पोशाक में उपयोग नहीं हो सकता","परिस्थिति अनुसार हेलमेट"}},
    {"Thai", new[]{"ชุดแต่งกาย","กดค้าง: ชุดแต่งกาย","ซ่อน","หมวก","เสื้อ","กางเกง","ผ้าคลุม","บันทึก","สวมใส่","ลบ","แน่ใจ?","ซ่อนอยู่","ชุดที่ {0}","ว่าง","ชื่อชุด","ซ่อน{0}","บ้าน","อุปกรณ์จริง","เปล่งแสง: ใช้เป็นชุดแต่งไม่ได้","หมวกตามสถานการณ์"}},
    {"Croatian", new[]{"Odjeća","Drži: Odjeća","Sakrij","Kaciga","Prsa","Noge","Plašt","Spremi","Odjeni","Obriši","Sigurno?","Skriveno","Komplet {0}","Prazno","Naziv odjeće","Sakrij {0}","Dom","Prava oprema","Svijetli: ne može se koristiti u odjeći","Kaciga prema situaciji"}},
    {"Georgian", new[]{"სამოსი","ხანგრძლივად: სამოსი","დამალვა","ჩაფხუტი","მკერდი","ფეხები","მოსასხამი","შენახვა","ჩაცმა","წაშლა","დარწმუნებული ხარ?","დამალული","ნაკრები {0}","ცარიელი","სამოსის სახელი","{0}-ის დამალვა","სახლი","ნამდვილი აღჭურვილობა","ასხივებს სინათლეს: სამოსში ვერ გამოიყენება","სიტუაციური ჩაფხუტი"}},
    {"Greek", new[]{"Ενδυμασία","Κράτα πατημένο: Ενδυμασία","Απόκρυψη","Κράνος","Στήθος","Πόδια","Κάπα","Αποθήκευση","Φόρεσε","Διαγραφή","Σίγουρα;","Κρυφό","Σετ {0}","Κενό","Όνομα ενδυμασίας","Απόκρυψη {0}","Σπίτι","Πραγματικός εξοπλισμός","Εκπέμπει φως: δεν χρησιμοποιείται σε εμφάνιση","Κράνος ανάλογα με την περίσταση"}},
    {"Serbian", new[]{"Одећа","Држи: Одећа","Сакриј","Кацига","Груди","Ноге","Плашт","Сачувај","Обуци","Обриши","Сигурно?","Скривено","Комплет {0}","Празно","Назив одеће","Сакриј {0}","Дом","Права опрема","Светли: не може се користити у одећи","Кацига према ситуацији"}},
    {"Ukrainian", new[]{"Вбрання","Утримуй: Вбрання","Сховати","Шолом","Груди","Ноги","Плащ","Зберегти","Вдягнути","Видалити","Точно?","Приховано","Набір {0}","Порожньо","Назва вбрання","Сховати {0}","Дім","Справжнє спорядження","Випромінює світло: не можна використати в образі","Шолом за ситуацією"}},
    {"Latvian", new[]{"Tērps","Turēt: Tērps","Paslēpt","Ķivere","Krūtis","Kājas","Apmetnis","Saglabāt","Uzvilkt","Dzēst","Droši?","Paslēpts","Komplekts {0}","Tukšs","Tērpa nosaukums","Paslēpt {0}","Mājas","Īstais ekipējums","Izstaro gaismu: nav izmantojams tērpos","Situatīvā ķivere"}},
    };

    /// <summary>
    /// AccessTools finds AddWord by name once, when the class is first used, and binds it as an
    /// open delegate. The Localization instance is therefore passed in as the first argument.
    /// </summary>
    private static readonly System.Action<Localization, string, string> AddWord =
        AccessTools.MethodDelegate<System.Action<Localization, string, string>>(
            AccessTools.Method(typeof(Localization), "AddWord"));
    /// <summary>
    /// The same words under their bare keys, so Get can answer without the game's lookup. Each Load
    /// overwrites it key by key and never clears it.
    /// </summary>
    private static readonly Dictionary<string, string> s_words = new Dictionary<string, string>();
    /// <summary>
    /// Language name last passed to Load, null before the first load. Get compares it with the
    /// selected language.
    /// </summary>
    private static string s_loaded;

    internal static void Load(Localization loc, string language)
    {
        // With no instance nothing is registered and s_loaded is left as it was, so a later Get
        // tries again.
        if (loc == null) return;
        // A null or unlisted name such as "Esperanto" falls back to the English array. The
        // requested name is still stored in s_loaded below, so Get does not reload on every call
        // for that language.
        if (language == null || !Translations.TryGetValue(language, out string[] values)) values = Translations["English"];
        for (int i = 0; i < Keys.Length; i++)
        {
            // Assumes the chosen array is at least as long as Keys, otherwise this throws. The
            // "taltato_vanity_" prefix keeps these words apart from the game's own keys.
            AddWord(loc, "taltato_vanity_" + Keys[i], values[i]);
            s_words[Keys[i]] = values[i];
        }
        // Recorded even after a fallback, matching what GetSelectedLanguage returns so the check
        // in Get settles.
        s_loaded = language;
    }

    /// <summary>
    /// Returns the key itself when no Localization instance exists or the key is unknown, so the
    /// interface shows "title" rather than failing.
    /// </summary>
    internal static string Get(string key)
    {
        if (Localization.instance is not {} loc) return key;
        string language = loc.GetSelectedLanguage();
        // A lazy reload that covers the first call before any load and any language change that
        // reached Get before the SetupLanguage postfix ran.
        if (s_loaded != language) Load(loc, language);
        return s_words.TryGetValue(key, out string value) ? value : key;
    }

    /// <summary>
    /// For example, Get("preset", "2") in English gives "Preset 2". If the key is missing, the bare
    /// key becomes the format string, which has no placeholder, so arg is dropped.
    /// </summary>
    internal static string Get(string key, string arg) => string.Format(Get(key), arg);
    /// <summary>
    /// i from 0 to 3 maps to Keys[3 + i], so 0 gives the helmet word and 3 the cape word. Any i of
    /// 4 or more uses the game's own trinket token instead of a mod word.
    /// </summary>
    internal static string Slot(int i) => i < 4 ? Get(Keys[3 + i]) : Game("$item_trinket");
    /// <summary>
    /// Passes text to the game's Localize so $ tokens resolve. Without an instance the raw text
    /// comes back unchanged.
    /// </summary>
    internal static string Game(string text) => Localization.instance is { } loc ? loc.Localize(text) : text;
}

// The words are loaded again each time the game sets up a language.
[HarmonyPatch(typeof(Localization), "SetupLanguage")]
static class SetupLanguage_Patch
{
    /// <summary>
    /// Runs after the game's SetupLanguage, so the mod's words are added again for the new
    /// language. The language argument binds by name to the original's parameter.
    /// </summary>
    private static void Postfix(Localization __instance, string language) => Loc.Load(__instance, language);
}

#endregion
#region Holding Use to open the outfit window

// A tap still talks to the barber; a hold opens the outfit window.
internal static class BarberHold
{
    /// <summary>
    /// The barber whose first press is in progress, or null when none is. Being a Unity object, a
    /// destroyed barber also fails the `!s_pending` test in Update.
    /// </summary>
    private static Barber s_pending;
    /// <summary>
    /// Time.time when the pending press began. Both hold calls and Update measure from it.
    /// </summary>
    private static float s_start;
    /// <summary>
    /// True only while Update replays a tap. It makes OnInteract return false so the original
    /// Interact runs.
    /// </summary>
    internal static bool Bypass;

    /// <summary>
    /// Keyboard and gamepad use buttons both count as still holding.
    /// </summary>
    private static bool UseHeld() => ZInput.GetButton("Use") || ZInput.GetButton("JoyUse");

    /// <summary>
    /// Returns true when the call is consumed, in which case the prefix skips the original, and
    /// false to let the original run. A hold of false marks the first press, and true marks the
    /// repeated calls while the key stays down.
    /// </summary>
    internal static bool OnInteract(Barber barber, Humanoid human, bool hold, bool alt)
    {
        // Other humanoids, alternate use and replayed taps go to the barber unchanged.
        if (Bypass || alt || human != Player.m_localPlayer) return false;

        // The first press is swallowed and only recorded. Whether it was a tap is decided on
        // release in Update.
        if (!hold)
        {
            s_pending = barber;
            s_start = Time.time;
            return true;
        }

        // Only the barber where the press began opens the window, and only once the hold time has
        // passed. With HoldTime 0.5 and a press at t = 10.0, hold calls at 10.3 do nothing and the
        // call at 10.5 opens. Clearing s_pending first means later hold calls and Update ignore
        // this press.
        if (s_pending == barber && Time.time - s_start >= Plugin.HoldTime.Value)
        {
            s_pending = null;
            Outfit.Open(barber);
        }
        // True even before the threshold or for another barber, so held calls never reach the
        // original interaction.
        return true;
    }

    // A tap is judged here, when the key goes up.
    internal static void Update()
    {
        // Does nothing while no press is pending or the button is still down. The first call after
        // release judges the press.
        if (!s_pending || UseHeld()) return;

        Barber barber = s_pending;
        s_pending = null;
        // A press that lasted the hold time without opening the window is dropped rather than
        // replayed. For example, with HoldTime 0.5, a release at 10.6 after a press at 10.0
        // replays nothing. The local player must also still exist.
        if (Time.time - s_start >= Plugin.HoldTime.Value || !Player.m_localPlayer) return;

        // Bypass wraps the replayed call so the prefix passes it to the original. The finally
        // resets it even if Interact throws; otherwise every later press would skip the hold
        // logic.
        Bypass = true;
        try { barber.Interact(Player.m_localPlayer, false, false); }
        finally { Bypass = false; }
    }
}

[HarmonyPatch(typeof(Barber), nameof(Barber.Interact))]
static class BarberInteract_Patch
{
    /// <summary>
    /// __0, __1 and __2 bind by position to Interact's user, hold and alt parameters.
    /// </summary>
    private static bool Prefix(Barber __instance, Humanoid __0, bool __1, bool __2, ref bool __result)
    {
        if (!BarberHold.OnInteract(__instance, __0, __1, __2)) return true;
        // A consumed call reports false as Interact's result and skips the original.
        __result = false;
        return false;
    }
}

[HarmonyPatch(typeof(Barber), nameof(Barber.GetHoverText))]
static class BarberHover_Patch
{
    private static void Postfix(Barber __instance, ref string __result)
    {
        Player player = Player.m_localPlayer;
        // No hint is added when the barber shows no hover text of its own.
        if (!player || string.IsNullOrEmpty(__result)) return;
        // The hint appears only within use distance plus one unit. With m_useDistance 2, it shows
        // up to a distance of 3.
        if (Vector3.Distance(player.transform.position, __instance.transform.position)
            > __instance.m_useDistance + 1f) return;

        // Loc.Game turns the $KEY_Use token into the bound key's label, and the trailing text is
        // the mod's own "hover" word.
        __result += Loc.Game("\n[<color=yellow><b>$KEY_Use</b></color>] ") + Loc.Get("hover");
    }
}

#endregion
