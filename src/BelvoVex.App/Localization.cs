/*
 * Swaps the visible text of a WPF window between English and the other languages held in the
 * in-memory tables below. On the first call to Apply, CaptureTree walks the logical tree from the
 * given root and records each ToggleButton, Button, TextBlock and TabItem that carries plain
 * string text in a shared dictionary keyed by the control. That capture happens once and is never
 * redone. Every later Apply sets Current and, for each recorded text that is a key of
 * Translations, passes Tr's result to SetText, so switching back to "en" restores the recorded
 * strings. Tr reads the Scouse map when Current is "sco", otherwise picks a column by position in
 * Langs, and returns its input whenever no entry exists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BelvoVex.App
{
    /// <summary>
    /// Whole-UI localization. English is the source language: on first use the control
    /// tree is captured as English. Picking another language swaps the captured
    /// control text (via <see cref="Tr"/>); <see cref="IsRightToLeft"/> tells which
    /// languages read right to left. Per-language tables below.
    /// </summary>
    public static class Localization
    {
        /// <summary>Language code order; index 1..N matches the columns (0..N-1) of the translation table.</summary>
        public static readonly string[] Langs = { "en", "es", "de", "ru", "ur", "ar", "pa", "pl", "cy", "zh", "fr", "tr", "fa", "sco" };
        /// <summary>
        /// Entry i is the name for Langs[i], each written in its own language. Both arrays hold 14
        /// entries, so a new language goes into both at the same position. Unless it gets its own
        /// map as "sco" does, it also needs a column in every Translations row at its index in
        /// Langs minus one.
        /// </summary>
        public static readonly string[] Names = { "English", "Español", "Deutsch", "Русский", "اردو", "العربية", "ਪੰਜਾਬੀ", "Polski", "Cymraeg", "中文", "Français", "Türkçe", "فارسی", "Scouse (la)" };

        /// <summary>
        /// Starts as "en" and changes only in Apply, which stores a member of Langs ("en" being one
        /// of them), so Tr only ever sees a known code through this property. Tr reads it on every
        /// call, so a string Tr returned before a language change keeps the old language until the
        /// caller translates it again.
        /// </summary>
        public static string Current { get; private set; } = "en";

        /// <summary>
        /// Only these three codes return true; any other string, including null, "pa" and "sco",
        /// returns false. Apply never touches FlowDirection, so a caller that wants a mirrored
        /// layout must apply this result itself.
        /// </summary>
        public static bool IsRightToLeft(string lang) => lang == "ur" || lang == "ar" || lang == "fa";

        /// <summary>
        /// Rows are found by the exact English text, using the default ordinal, case-sensitive
        /// string comparer. A key must therefore match a control's text character for character,
        /// including the "…" ellipsis, trailing colons, and symbols such as "▾" or "²". Each row
        /// lists the languages in Langs order from "es" to "fa", giving 12 columns with none for
        /// "en" or "sco". If a row is shorter than 12, Tr falls back to English for the missing
        /// columns instead of throwing. Apply only rewrites a text that has a row here; an entry in
        /// Sco alone is not enough.
        /// </summary>
        static readonly Dictionary<string, string[]> Translations = new()
        {
            ["Drawing"] = new[]{ "Dibujo", "Zeichnung", "Чертёж", "ڈرائنگ", "رسم", "ਡਰਾਇੰਗ", "Rysunek", "Lluniad", "图形", "Dessin", "Çizim", "نقشه" },
            ["Point Manager"] = new[]{ "Gestor de puntos", "Punktmanager", "Менеджер точек", "پوائنٹ مینیجر", "مدير النقاط", "ਪੁਆਇੰਟ ਮੈਨੇਜਰ", "Menedżer punktów", "Rheolwr Pwyntiau", "点管理器", "Gestionnaire de points", "Nokta Yöneticisi", "مدیر نقاط" },
            ["About"] = new[]{ "Acerca de", "Über", "О программе", "تعارف", "حول", "ਬਾਰੇ", "O programie", "Ynghylch", "关于", "À propos", "Hakkında", "درباره" },
            ["Diary"] = new[]{ "Diario", "Tagebuch", "Дневник", "ڈائری", "يوميات", "ਡਾਇਰੀ", "Dziennik", "Dyddiadur", "日志", "Journal", "Günlük", "دفترچه" },
            ["Home"] = new[]{ "Inicio", "Start", "Главная", "ہوم", "الرئيسية", "ਹੋਮ", "Narzędzia główne", "Cartref", "主页", "Accueil", "Giriş", "خانه" },
            ["Annotate"] = new[]{ "Anotar", "Beschriften", "Аннотации", "تشریح", "تعليق", "ਟਿੱਪਣੀ", "Adnotacje", "Anodi", "标注", "Annoter", "Açıklama", "حاشیه‌نویسی" },
            ["Survey"] = new[]{ "Topografía", "Vermessung", "Съёмка", "سروے", "مساحة", "ਸਰਵੇਖਣ", "Pomiary", "Arolwg", "测量", "Levé", "Ölçüm", "نقشه‌برداری" },
            ["New"] = new[]{ "Nuevo", "Neu", "Создать", "نیا", "جديد", "ਨਵਾਂ", "Nowy", "Newydd", "新建", "Nouveau", "Yeni", "جدید" },
            ["Open DXF…"] = new[]{ "Abrir DXF…", "DXF öffnen…", "Открыть DXF…", "DXF کھولیں…", "فتح DXF…", "DXF ਖੋਲ੍ਹੋ…", "Otwórz DXF…", "Agor DXF…", "打开 DXF…", "Ouvrir DXF…", "DXF Aç…", "باز کردن DXF…" },
            ["Open DWG…"] = new[]{ "Abrir DWG…", "DWG öffnen…", "Открыть DWG…", "DWG کھولیں…", "فتح DWG…", "DWG ਖੋਲ੍ਹੋ…", "Otwórz DWG…", "Agor DWG…", "打开 DWG…", "Ouvrir DWG…", "DWG Aç…", "باز کردن DWG…" },
            ["Save"] = new[]{ "Guardar", "Speichern", "Сохранить", "محفوظ کریں", "حفظ", "ਸੰਭਾਲੋ", "Zapisz", "Cadw", "保存", "Enregistrer", "Kaydet", "ذخیره" },
            ["Save As…"] = new[]{ "Guardar como…", "Speichern unter…", "Сохранить как…", "بطور محفوظ کریں…", "حفظ باسم…", "ਇਸ ਤਰ੍ਹਾਂ ਸੰਭਾਲੋ…", "Zapisz jako…", "Cadw Fel…", "另存为…", "Enregistrer sous…", "Farklı Kaydet…", "ذخیره به‌نام…" },
            ["Print…"] = new[]{ "Imprimir…", "Drucken…", "Печать…", "پرنٹ…", "طباعة…", "ਪ੍ਰਿੰਟ…", "Drukuj…", "Argraffu…", "打印…", "Imprimer…", "Yazdır…", "چاپ…" },
            ["Sample"] = new[]{ "Ejemplo", "Beispiel", "Пример", "نمونہ", "عينة", "ਨਮੂਨਾ", "Przykład", "Sampl", "示例", "Exemple", "Örnek", "نمونه" },
            ["Theme"] = new[]{ "Tema", "Design", "Тема", "تھیم", "سمة", "ਥੀਮ", "Motyw", "Thema", "主题", "Thème", "Tema", "پوسته" },
            ["Zoom fit"] = new[]{ "Encuadrar", "Einpassen", "Показать всё", "فٹ زوم", "ملء الشاشة", "ਜ਼ੂਮ ਫਿੱਟ", "Dopasuj", "Ffitio", "缩放全图", "Zoom étendu", "Sığdır", "بزرگ‌نمایی مناسب" },
            ["File / View"] = new[]{ "Archivo / Vista", "Datei / Ansicht", "Файл / Вид", "فائل / منظر", "ملف / عرض", "ਫਾਈਲ / ਦ੍ਰਿਸ਼", "Plik / Widok", "Ffeil / Golwg", "文件 / 视图", "Fichier / Vue", "Dosya / Görünüm", "پرونده / نما" },
            ["Line"] = new[]{ "Línea", "Linie", "Линия", "لکیر", "خط", "ਲਾਈਨ", "Linia", "Llinell", "直线", "Ligne", "Çizgi", "خط" },
            ["Point"] = new[]{ "Punto", "Punkt", "Точка", "نقطہ", "نقطة", "ਬਿੰਦੂ", "Punkt", "Pwynt", "点", "Point", "Nokta", "نقطه" },
            ["Circle"] = new[]{ "Círculo", "Kreis", "Круг", "دائرہ", "دائرة", "ਚੱਕਰ", "Okrąg", "Cylch", "圆", "Cercle", "Daire", "دایره" },
            ["Polyline"] = new[]{ "Polilínea", "Polylinie", "Полилиния", "پولی لائن", "خط متعدد", "ਪੌਲੀਲਾਈਨ", "Polilinia", "Amllinell", "多段线", "Polyligne", "Çoklu çizgi", "چندخطی" },
            ["Arc"] = new[]{ "Arco", "Bogen", "Дуга", "قوس", "قوس", "ਚਾਪ", "Łuk", "Arc", "圆弧", "Arc", "Yay", "کمان" },
            ["Pt style…"] = new[]{ "Estilo pto…", "Punktstil…", "Стиль точки…", "نقطہ انداز…", "نمط النقطة…", "ਬਿੰਦੂ ਸ਼ੈਲੀ…", "Styl punktu…", "Arddull pwynt…", "点样式…", "Style de point…", "Nokta stili…", "سبک نقطه…" },
            ["Draw"] = new[]{ "Dibujar", "Zeichnen", "Черчение", "بنائیں", "رسم", "ਖਿੱਚੋ", "Rysuj", "Lluniadu", "绘图", "Dessiner", "Çiz", "ترسیم" },
            ["Move"] = new[]{ "Mover", "Verschieben", "Переместить", "منتقل کریں", "تحريك", "ਹਿਲਾਓ", "Przesuń", "Symud", "移动", "Déplacer", "Taşı", "انتقال" },
            ["Copy"] = new[]{ "Copiar", "Kopieren", "Копировать", "نقل", "نسخ", "ਕਾਪੀ", "Kopiuj", "Copïo", "复制", "Copier", "Kopyala", "کپی" },
            ["Rotate"] = new[]{ "Girar", "Drehen", "Повернуть", "گھمائیں", "تدوير", "ਘੁਮਾਓ", "Obróć", "Cylchdroi", "旋转", "Pivoter", "Döndür", "چرخش" },
            ["Erase"] = new[]{ "Borrar", "Löschen", "Стереть", "مٹائیں", "مسح", "ਮਿਟਾਓ", "Wymaż", "Dileu", "删除", "Effacer", "Sil", "پاک کردن" },
            ["Modify"] = new[]{ "Modificar", "Ändern", "Изменение", "ترمیم", "تعديل", "ਸੋਧੋ", "Modyfikuj", "Addasu", "修改", "Modifier", "Değiştir", "ویرایش" },
            ["Identify"] = new[]{ "Identificar", "Identifizieren", "Определить", "شناخت", "تحديد", "ਪਛਾਣੋ", "Identyfikuj", "Adnabod", "查询", "Identifier", "Tanımla", "شناسایی" },
            ["Select"] = new[]{ "Seleccionar", "Auswählen", "Выбрать", "منتخب کریں", "اختيار", "ਚੁਣੋ", "Zaznacz", "Dewis", "选择", "Sélectionner", "Seç", "انتخاب" },
            ["Properties"] = new[]{ "Propiedades", "Eigenschaften", "Свойства", "خصوصیات", "خصائص", "ਵਿਸ਼ੇਸ਼ਤਾਵਾਂ", "Właściwości", "Priodweddau", "特性", "Propriétés", "Özellikler", "ویژگی‌ها" },
            ["Undo"] = new[]{ "Deshacer", "Rückgängig", "Отменить", "واپس", "تراجع", "ਵਾਪਸ", "Cofnij", "Dadwneud", "撤销", "Annuler", "Geri al", "واگرد" },
            ["Redo"] = new[]{ "Rehacer", "Wiederholen", "Повторить", "دوبارہ", "إعادة", "ਮੁੜ ਕਰੋ", "Ponów", "Ail-wneud", "重做", "Rétablir", "Yinele", "ازنو" },
            ["Inquiry / Edit"] = new[]{ "Consulta / Edición", "Abfrage / Bearbeiten", "Запрос / Правка", "استفسار / ترمیم", "استعلام / تحرير", "ਪੁੱਛਗਿੱਛ / ਸੋਧ", "Zapytanie / Edycja", "Ymholiad / Golygu", "查询 / 编辑", "Renseign. / Édit.", "Sorgu / Düzen", "پرس‌وجو / ویرایش" },
            ["Language"] = new[]{ "Idioma", "Sprache", "Язык", "زبان", "اللغة", "ਭਾਸ਼ਾ", "Język", "Iaith", "语言", "Langue", "Dil", "زبان" },
            // Labels that carry this prefix need the prefixed key too, or the
            // capture-and-swap never matches a key and the label stays in English.
            ["🌐 Language"] = new[]{ "🌐 Idioma", "🌐 Sprache", "🌐 Язык", "🌐 زبان", "🌐 اللغة", "🌐 ਭਾਸ਼ਾ", "🌐 Język", "🌐 Iaith", "🌐 语言", "🌐 Langue", "🌐 Dil", "🌐 زبان" },
            ["Text"] = new[]{ "Texto", "Text", "Текст", "متن", "نص", "ਟੈਕਸਟ", "Tekst", "Testun", "文字", "Texte", "Metin", "متن" },
            ["Text edit"] = new[]{ "Editar texto", "Text bearbeiten", "Правка текста", "متن ترمیم", "تحرير النص", "ਟੈਕਸਟ ਸੋਧ", "Edycja tekstu", "Golygu testun", "文字编辑", "Éditer texte", "Metni düzenle", "ویرایش متن" },
            ["Label point"] = new[]{ "Etiquetar punto", "Punkt beschriften", "Подписать точку", "نقطہ لیبل", "تسمية نقطة", "ਬਿੰਦੂ ਲੇਬਲ", "Etykieta punktu", "Labelu pwynt", "标注点", "Étiqueter point", "Nokta etiketle", "برچسب نقطه" },
            ["Aligned"] = new[]{ "Alineada", "Ausgerichtet", "Параллельный", "ہم آہنگ", "محاذى", "ਇਕਸਾਰ", "Wyrównany", "Alinedig", "对齐", "Alignée", "Hizalı", "هم‌راستا" },
            ["Linear"] = new[]{ "Lineal", "Linear", "Линейный", "لکیری", "خطي", "ਰੇਖਿਕ", "Liniowy", "Llinol", "线性", "Linéaire", "Doğrusal", "خطی" },
            ["Angular"] = new[]{ "Angular", "Winkel", "Угловой", "زاویائی", "زاوي", "ਕੋਣੀ", "Kątowy", "Onglaidd", "角度", "Angulaire", "Açısal", "زاویه‌ای" },
            ["Radius"] = new[]{ "Radio", "Radius", "Радиус", "رداس", "نصف قطر", "ਅਰਧ ਵਿਆਸ", "Promień", "Radiws", "半径", "Rayon", "Yarıçap", "شعاع" },
            ["Dim style…"] = new[]{ "Estilo de cota…", "Bemaßungsstil…", "Стиль размера…", "پیمائش انداز…", "نمط الأبعاد…", "ਮਾਪ ਸ਼ੈਲੀ…", "Styl wymiaru…", "Arddull dimensiwn…", "标注样式…", "Style de cote…", "Ölçü stili…", "سبک اندازه…" },
            ["Dimensions"] = new[]{ "Cotas", "Bemaßung", "Размеры", "پیمائشیں", "الأبعاد", "ਮਾਪ", "Wymiary", "Dimensiynau", "标注", "Cotations", "Ölçüler", "اندازه‌گذاری" },
            ["Paste"] = new[]{ "Pegar", "Einfügen", "Вставить", "چسپاں", "لصق", "ਚੇਪੋ", "Wklej", "Gludo", "粘贴", "Coller", "Yapıştır", "چسباندن" },
            ["Copy (base pt)"] = new[]{ "Copiar (base)", "Kopieren (Basis)", "Копир. (база)", "کاپی (بنیاد)", "نسخ (أساس)", "ਕਾਪੀ (ਬੇਸ)", "Kopiuj (baza)", "Copïo (sail)", "复制 (基点)", "Copier (pt base)", "Kopyala (taban)", "کپی (نقطه پایه)" },
            ["Clipboard"] = new[]{ "Portapapeles", "Zwischenablage", "Буфер обмена", "کلپ بورڈ", "الحافظة", "ਕਲਿੱਪਬੋਰਡ", "Schowek", "Clipfwrdd", "剪贴板", "Presse-papiers", "Pano", "کلیپ‌بورد" },
            ["Measure"] = new[]{ "Medir", "Messen", "Измерить", "پیمائش", "قياس", "ਮਾਪੋ", "Zmierz", "Mesur", "测量", "Mesurer", "Ölç", "اندازه‌گیری" },
            ["Inquiry"] = new[]{ "Consulta", "Abfrage", "Запрос", "استفسار", "استعلام", "ਪੁੱਛਗਿੱਛ", "Zapytanie", "Ymholiad", "查询", "Renseigner", "Sorgu", "پرس‌وجو" },
            ["Build surface"] = new[]{ "Crear superficie", "Oberfläche erstellen", "Создать поверхность", "سطح بنائیں", "إنشاء سطح", "ਸਤਹ ਬਣਾਓ", "Utwórz powierzchnię", "Creu arwyneb", "创建曲面", "Créer surface", "Yüzey oluştur", "ساخت سطح" },
            ["Show/Hide"] = new[]{ "Mostrar/Ocultar", "Ein/Aus", "Показать/Скрыть", "دکھائیں/چھپائیں", "إظهار/إخفاء", "ਦਿਖਾਓ/ਲੁਕਾਓ", "Pokaż/Ukryj", "Dangos/Cuddio", "显示/隐藏", "Afficher/Masquer", "Göster/Gizle", "نمایش/پنهان" },
            ["Surface info"] = new[]{ "Info de superficie", "Oberflächeninfo", "О поверхности", "سطح معلومات", "معلومات السطح", "ਸਤਹ ਜਾਣਕਾਰੀ", "Info o powierzchni", "Gwybodaeth arwyneb", "曲面信息", "Info surface", "Yüzey bilgisi", "اطلاعات سطح" },
            ["Surface (TIN)"] = new[]{ "Superficie (TIN)", "Oberfläche (TIN)", "Поверхность (TIN)", "سطح (TIN)", "السطح (TIN)", "ਸਤਹ (TIN)", "Powierzchnia (TIN)", "Arwyneb (TIN)", "曲面 (TIN)", "Surface (TIN)", "Yüzey (TIN)", "سطح (TIN)" },
            ["Contours…"] = new[]{ "Curvas de nivel…", "Höhenlinien…", "Горизонтали…", "کونٹور…", "خطوط الكنتور…", "ਕੰਟੂਰ…", "Warstwice…", "Cyfuchliniau…", "等高线…", "Courbes de niveau…", "Eş yükselti…", "منحنی میزان…" },
            ["Spot level"] = new[]{ "Cota puntual", "Höhenpunkt", "Отметка", "مقامی سطح", "منسوب نقطي", "ਸਪਾਟ ਲੈਵਲ", "Rzędna", "Lefel bwynt", "高程点", "Point coté", "Kot noktası", "نقطه ارتفاعی" },
            ["Analyse"] = new[]{ "Analizar", "Analysieren", "Анализ", "تجزیہ", "تحليل", "ਵਿਸ਼ਲੇਸ਼ਣ", "Analizuj", "Dadansoddi", "分析", "Analyser", "Analiz", "تحلیل" },
            ["Volume Analysis…"] = new[]{ "Análisis de volumen…", "Volumenanalyse…", "Анализ объёмов…", "حجم کا تجزیہ…", "تحليل الأحجام…", "ਆਇਤਨ ਵਿਸ਼ਲੇਸ਼ਣ…", "Analiza objętości…", "Dadansoddi cyfaint…", "体积分析…", "Analyse de volume…", "Hacim Analizi…", "تحلیل حجم…" },
            ["Cut & Fill…"] = new[]{ "Desmonte y relleno…", "Abtrag & Auftrag…", "Выемка и насыпь…", "کٹ اور فل…", "قطع وردم…", "ਕੱਟ ਤੇ ਫਿਲ…", "Wykop i nasyp…", "Torri a Llenwi…", "挖填…", "Déblai/Remblai…", "Yarma/Dolgu…", "خاکبرداری/خاکریزی…" },
            ["Stockpiles…"] = new[]{ "Acopios…", "Halden…", "Штабели…", "ذخیرے…", "أكوام…", "ਸਟਾਕਪਾਈਲ…", "Hałdy…", "Pentyrrau…", "料堆…", "Stocks…", "Yığınlar…", "دپوها…" },
            ["Volumes"] = new[]{ "Volúmenes", "Volumen", "Объёмы", "حجم", "الأحجام", "ਆਇਤਨ", "Objętości", "Cyfeintiau", "体积", "Volumes", "Hacimler", "حجم‌ها" },
            ["Layers"] = new[]{ "Capas", "Layer", "Слои", "تہیں", "الطبقات", "ਲੇਅਰ", "Warstwy", "Haenau", "图层", "Calques", "Katmanlar", "لایه‌ها" },
            ["Add"] = new[]{ "Añadir", "Hinzufügen", "Добавить", "شامل کریں", "إضافة", "ਜੋੜੋ", "Dodaj", "Ychwanegu", "添加", "Ajouter", "Ekle", "افزودن" },
            ["Delete"] = new[]{ "Eliminar", "Löschen", "Удалить", "حذف کریں", "حذف", "ਮਿਟਾਓ", "Usuń", "Dileu", "删除", "Supprimer", "Sil", "حذف" },
            ["Command:"] = new[]{ "Comando:", "Befehl:", "Команда:", "کمانڈ:", "أمر:", "ਕਮਾਂਡ:", "Polecenie:", "Gorchymyn:", "命令：", "Commande :", "Komut:", "فرمان:" },
            ["Offset"] = new[]{ "Desfase", "Versatz", "Смещение", "آفسیٹ", "إزاحة", "ਆਫਸੈੱਟ", "Odsunięcie", "Atred", "偏移", "Décaler", "Ötele", "آفست" },
            ["Extend"] = new[]{ "Alargar", "Verlängern", "Удлинить", "بڑھائیں", "تمديد", "ਵਧਾਓ", "Wydłuż", "Estyn", "延伸", "Prolonger", "Uzat", "امتداد" },
            ["Divide"] = new[]{ "Dividir", "Teilen", "Разделить", "تقسیم", "تقسيم", "ਵੰਡੋ", "Podziel", "Rhannu", "定数等分", "Diviser", "Böl", "تقسیم" },
            ["Fillet"] = new[]{ "Empalme", "Abrunden", "Сопряжение", "فلٹ", "تقويس", "ਫਿਲਟ", "Zaokrąglij", "Ffiled", "圆角", "Raccord", "Yuvarlat", "گردکردن گوشه" },
            ["Explode"] = new[]{ "Descomponer", "Auflösen", "Расчленить", "توڑیں", "تفكيك", "ਤੋੜੋ", "Rozbij", "Chwalu", "分解", "Décomposer", "Patlat", "انفجار" },
            ["Rectangle"] = new[]{ "Rectángulo", "Rechteck", "Прямоугольник", "مستطیل", "مستطيل", "ਆਇਤ", "Prostokąt", "Petryal", "矩形", "Rectangle", "Dikdörtgen", "مستطیل" },
            ["Scale"] = new[]{ "Escala", "Skalieren", "Масштаб", "پیمانہ", "تحجيم", "ਸਕੇਲ", "Skaluj", "Graddfa", "缩放", "Échelle", "Ölçekle", "مقیاس" },
            ["Snap…"] = new[]{ "Snap…", "Fang…", "Привязка…", "سنیپ…", "التقاط…", "ਸਨੈਪ…", "Przyciąganie…", "Snap…", "捕捉…", "Accrochage…", "Yakalama…", "گیرش…" },
            ["Export Points"] = new[]{ "Exportar puntos", "Punkte exportieren", "Экспорт точек", "پوائنٹس برآمد", "تصدير النقاط", "ਪੁਆਇੰਟ ਭੇਜੋ", "Eksportuj punkty", "Allforio pwyntiau", "导出点", "Exporter points", "Nokta Dışa Aktar", "خروجی نقاط" },
            ["Import points…"] = new[]{ "Importar puntos…", "Punkte importieren…", "Импорт точек…", "پوائنٹس درآمد…", "استيراد النقاط…", "ਪੁਆਇੰਟ ਆਯਾਤ…", "Importuj punkty…", "Mewnforio pwyntiau…", "导入点…", "Importer points…", "Nokta içe aktar…", "ورود نقاط…" },
            ["Import CSV"] = new[]{ "Importar CSV", "CSV importieren", "Импорт CSV", "CSV درآمد", "استيراد CSV", "CSV ਆਯਾਤ", "Importuj CSV", "Mewnforio CSV", "导入 CSV", "Importer CSV", "CSV içe aktar", "ورود CSV" },
            ["Import DXF"] = new[]{ "Importar DXF", "DXF importieren", "Импорт DXF", "DXF درآمد", "استيراد DXF", "DXF ਆਯਾਤ", "Importuj DXF", "Mewnforio DXF", "导入 DXF", "Importer DXF", "DXF içe aktar", "ورود DXF" },
            ["Export CSV"] = new[]{ "Exportar CSV", "CSV exportieren", "Экспорт CSV", "CSV برآمد", "تصدير CSV", "CSV ਭੇਜੋ", "Eksportuj CSV", "Allforio CSV", "导出 CSV", "Exporter CSV", "CSV dışa aktar", "خروجی CSV" },
            ["Export to drawing"] = new[]{ "Exportar al dibujo", "In Zeichnung exportieren", "Экспорт в чертёж", "ڈرائنگ میں برآمد", "تصدير إلى الرسم", "ਡਰਾਇੰਗ ਵਿੱਚ ਭੇਜੋ", "Eksportuj do rysunku", "Allforio i lluniad", "导出到图形", "Exporter vers dessin", "Çizime aktar", "خروجی به نقشه" },
            ["Add point"] = new[]{ "Añadir punto", "Punkt hinzufügen", "Добавить точку", "نقطہ شامل کریں", "إضافة نقطة", "ਬਿੰਦੂ ਜੋੜੋ", "Dodaj punkt", "Ychwanegu pwynt", "添加点", "Ajouter point", "Nokta ekle", "افزودن نقطه" },
            ["Clear"] = new[]{ "Limpiar", "Leeren", "Очистить", "صاف کریں", "مسح", "ਸਾਫ਼ ਕਰੋ", "Wyczyść", "Clirio", "清除", "Effacer", "Temizle", "پاک کردن" },
            ["Surfaces"] = new[]{ "Superficies", "Oberflächen", "Поверхности", "سطحیں", "الأسطح", "ਸਤਹਾਂ", "Powierzchnie", "Arwynebau", "曲面", "Surfaces", "Yüzeyler", "سطوح" },
            ["Breakline"] = new[]{ "Línea de rotura", "Bruchkante", "Структурная линия", "بریک لائن", "خط الكسر", "ਬ੍ਰੇਕਲਾਈਨ", "Linia nieciągłości", "Llinell doriad", "断裂线", "Ligne de rupture", "Kırık çizgi", "خط شکست" },
            ["Remove"] = new[]{ "Quitar", "Entfernen", "Удалить", "ہٹائیں", "إزالة", "ਹਟਾਓ", "Usuń", "Tynnu", "移除", "Retirer", "Kaldır", "حذف" },
            ["Edit…"] = new[]{ "Editar…", "Bearbeiten…", "Правка…", "ترمیم…", "تعديل…", "ਸੋਧੋ…", "Edytuj…", "Golygu…", "编辑…", "Éditer…", "Düzenle…", "ویرایش…" },
            // status / prompt lines
            ["Type a command (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) or use the ribbon."] = new[]{ "Escriba un comando (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) o use la cinta.", "Geben Sie einen Befehl ein (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) oder nutzen Sie das Menüband.", "Введите команду (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) или используйте ленту.", "کمانڈ ٹائپ کریں (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) یا ربن استعمال کریں۔", "اكتب أمرًا (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) أو استخدم الشريط.", "ਕਮਾਂਡ ਟਾਈਪ ਕਰੋ (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) ਜਾਂ ਰਿਬਨ ਵਰਤੋ।", "Wpisz polecenie (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) lub użyj wstążki.", "Teipiwch orchymyn (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) neu defnyddiwch y rhuban.", "输入命令 (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) 或使用功能区。", "Tapez une commande (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) ou utilisez le ruban.", "Bir komut yazın (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) veya şeridi kullanın.", "یک فرمان تایپ کنید (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) یا از نوار ابزار استفاده کنید." },
            ["Wheel = zoom · middle-drag (or left-drag empty space) = pan · click a tool or type a command."] = new[]{ "Rueda = zoom · arrastrar central (o izquierdo en vacío) = encuadre · haga clic en una herramienta o escriba un comando.", "Rad = Zoom · mittlere Maustaste ziehen (oder links im leeren Bereich) = schwenken · Werkzeug anklicken oder Befehl eingeben.", "Колесо = масштаб · перетаскивание средней кнопкой (или левой по пустому месту) = панорама · выберите инструмент или введите команду.", "وہیل = زوم · درمیانی گھسیٹ (یا خالی جگہ بائیں گھسیٹ) = پین · ٹول پر کلک کریں یا کمانڈ لکھیں۔", "العجلة = تكبير · السحب الأوسط (أو الأيسر في مكان فارغ) = تحريك · انقر أداة أو اكتب أمرًا.", "ਵ੍ਹੀਲ = ਜ਼ੂਮ · ਵਿਚਕਾਰਲਾ ਖਿੱਚ (ਜਾਂ ਖਾਲੀ ਥਾਂ ਖੱਬਾ ਖਿੱਚ) = ਪੈਨ · ਟੂਲ ਦਬਾਓ ਜਾਂ ਕਮਾਂਡ ਲਿਖੋ।", "Kółko = powiększenie · przeciąganie środkowym (lub lewym po pustym) = przesuwanie · kliknij narzędzie lub wpisz polecenie.", "Olwyn = chwyddo · llusgo canol (neu chwith ar le gwag) = panio · cliciwch offeryn neu deipiwch orchymyn.", "滚轮 = 缩放 · 中键拖动 (或在空白处左键拖动) = 平移 · 点击工具或输入命令。", "Molette = zoom · glisser milieu (ou gauche sur zone vide) = panoramique · cliquez un outil ou tapez une commande.", "Tekerlek = yakınlaştır · orta sürükle (veya boş alanda sol sürükle) = kaydır · bir araç seçin veya komut yazın.", "غلتک = بزرگ‌نمایی · کشیدن با دکمه وسط (یا چپ در فضای خالی) = جابجایی · یک ابزار کلیک کنید یا فرمان تایپ کنید." },
            ["LINE — start point (click, snap, or type E,N):"] = new[]{ "LINE — punto inicial (clic o escriba E,N):", "LINE — Startpunkt (klicken oder E,N eingeben):", "LINE — начальная точка (клик или ввод E,N):", "LINE — ابتدائی نقطہ (کلک یا E,N لکھیں):", "LINE — نقطة البداية (انقر أو اكتب E,N):", "LINE — ਸ਼ੁਰੂਆਤੀ ਬਿੰਦੂ (ਕਲਿੱਕ ਜਾਂ E,N ਲਿਖੋ):", "LINE — punkt początkowy (kliknij lub wpisz E,N):", "LINE — pwynt cychwyn (cliciwch neu deipiwch E,N):", "LINE — 起点 (点击或输入 E,N)：", "LINE — point de départ (cliquez ou tapez E,N) :", "LINE — başlangıç noktası (tıklayın veya E,N yazın):", "LINE — نقطه شروع (کلیک کنید یا E,N تایپ کنید):" },
            ["POINT — click to place points (Esc to stop)."] = new[]{ "POINT — clic para colocar puntos (Esc para parar).", "POINT — klicken zum Setzen von Punkten (Esc zum Beenden).", "POINT — щёлкните для размещения точек (Esc — стоп).", "POINT — نقطے رکھنے کے لیے کلک کریں (روکنے کے لیے Esc)۔", "POINT — انقر لوضع النقاط (Esc للإيقاف).", "POINT — ਬਿੰਦੂ ਰੱਖਣ ਲਈ ਕਲਿੱਕ ਕਰੋ (ਰੋਕਣ ਲਈ Esc)।", "POINT — kliknij, aby umieścić punkty (Esc, aby zakończyć).", "POINT — cliciwch i osod pwyntiau (Esc i atal).", "POINT — 点击放置点 (Esc 停止)。", "POINT — cliquez pour placer des points (Esc pour arrêter).", "POINT — nokta yerleştirmek için tıklayın (durmak için Esc).", "POINT — برای گذاشتن نقاط کلیک کنید (Esc برای توقف)." },
            ["CIRCLE — centre:"] = new[]{ "CIRCLE — centro:", "CIRCLE — Mittelpunkt:", "CIRCLE — центр:", "CIRCLE — مرکز:", "CIRCLE — المركز:", "CIRCLE — ਕੇਂਦਰ:", "CIRCLE — środek:", "CIRCLE — canol:", "CIRCLE — 圆心：", "CIRCLE — centre :", "CIRCLE — merkez:", "CIRCLE — مرکز:" },
            ["PLINE — start point:"] = new[]{ "PLINE — punto inicial:", "PLINE — Startpunkt:", "PLINE — начальная точка:", "PLINE — ابتدائی نقطہ:", "PLINE — نقطة البداية:", "PLINE — ਸ਼ੁਰੂਆਤੀ ਬਿੰਦੂ:", "PLINE — punkt początkowy:", "PLINE — pwynt cychwyn:", "PLINE — 起点：", "PLINE — point de départ :", "PLINE — başlangıç noktası:", "PLINE — نقطه شروع:" },
            ["ARC — start point:"] = new[]{ "ARC — punto inicial:", "ARC — Startpunkt:", "ARC — начальная точка:", "ARC — ابتدائی نقطہ:", "ARC — نقطة البداية:", "ARC — ਸ਼ੁਰੂਆਤੀ ਬਿੰਦੂ:", "ARC — punkt początkowy:", "ARC — pwynt cychwyn:", "ARC — 起点：", "ARC — point de départ :", "ARC — başlangıç noktası:", "ARC — نقطه شروع:" },
            ["TEXT — insertion point:"] = new[]{ "TEXT — punto de inserción:", "TEXT — Einfügepunkt:", "TEXT — точка вставки:", "TEXT — اندراج نقطہ:", "TEXT — نقطة الإدراج:", "TEXT — ਸੰਮਿਲਨ ਬਿੰਦੂ:", "TEXT — punkt wstawienia:", "TEXT — pwynt mewnosod:", "TEXT — 插入点：", "TEXT — point d'insertion :", "TEXT — ekleme noktası:", "TEXT — نقطه درج:" },
            ["LABEL POINT — click points to label E/N/H (Esc to stop)."] = new[]{ "LABEL POINT — clic en puntos para etiquetar E/N/H (Esc para parar).", "LABEL POINT — Punkte anklicken zum Beschriften E/N/H (Esc zum Beenden).", "LABEL POINT — щёлкайте точки для подписи E/N/H (Esc — стоп).", "LABEL POINT — E/N/H لیبل کے لیے نقطوں پر کلک کریں (روکنے کے لیے Esc)۔", "LABEL POINT — انقر النقاط لتسمية E/N/H (Esc للإيقاف).", "LABEL POINT — E/N/H ਲੇਬਲ ਲਈ ਬਿੰਦੂਆਂ 'ਤੇ ਕਲਿੱਕ ਕਰੋ (ਰੋਕਣ ਲਈ Esc)।", "LABEL POINT — kliknij punkty, aby oznaczyć E/N/H (Esc, aby zakończyć).", "LABEL POINT — cliciwch bwyntiau i labelu E/N/H (Esc i atal).", "LABEL POINT — 点击点以标注 E/N/H (Esc 停止)。", "LABEL POINT — cliquez des points pour étiqueter E/N/H (Esc pour arrêter).", "LABEL POINT — E/N/H etiketlemek için noktalara tıklayın (durmak için Esc).", "LABEL POINT — برای برچسب E/N/H روی نقاط کلیک کنید (Esc برای توقف)." },
            ["IDENTIFY — click points to read E/N/H (Esc to stop)."] = new[]{ "IDENTIFY — clic en puntos para leer E/N/H (Esc para parar).", "IDENTIFY — Punkte anklicken zum Ablesen E/N/H (Esc zum Beenden).", "IDENTIFY — щёлкайте точки для чтения E/N/H (Esc — стоп).", "IDENTIFY — E/N/H پڑھنے کے لیے نقطوں پر کلک کریں (روکنے کے لیے Esc)۔", "IDENTIFY — انقر النقاط لقراءة E/N/H (Esc للإيقاف).", "IDENTIFY — E/N/H ਪੜ੍ਹਨ ਲਈ ਬਿੰਦੂਆਂ 'ਤੇ ਕਲਿੱਕ ਕਰੋ (ਰੋਕਣ ਲਈ Esc)।", "IDENTIFY — kliknij punkty, aby odczytać E/N/H (Esc, aby zakończyć).", "IDENTIFY — cliciwch bwyntiau i ddarllen E/N/H (Esc i atal).", "IDENTIFY — 点击点以读取 E/N/H (Esc 停止)。", "IDENTIFY — cliquez des points pour lire E/N/H (Esc pour arrêter).", "IDENTIFY — E/N/H okumak için noktalara tıklayın (durmak için Esc).", "IDENTIFY — برای خواندن E/N/H روی نقاط کلیک کنید (Esc برای توقف)." },
            ["MEASURE — click points; Enter/Esc to finish."] = new[]{ "MEASURE — clic en puntos; Enter/Esc para terminar.", "MEASURE — Punkte anklicken; Enter/Esc zum Beenden.", "MEASURE — щёлкайте точки; Enter/Esc — завершить.", "MEASURE — نقطوں پر کلک کریں؛ ختم کے لیے Enter/Esc۔", "MEASURE — انقر النقاط؛ Enter/Esc للإنهاء.", "MEASURE — ਬਿੰਦੂਆਂ 'ਤੇ ਕਲਿੱਕ ਕਰੋ; ਖ਼ਤਮ ਲਈ Enter/Esc।", "MEASURE — kliknij punkty; Enter/Esc, aby zakończyć.", "MEASURE — cliciwch bwyntiau; Enter/Esc i orffen.", "MEASURE — 点击点；Enter/Esc 结束。", "MEASURE — cliquez des points ; Enter/Esc pour terminer.", "MEASURE — noktalara tıklayın; bitirmek için Enter/Esc.", "MEASURE — روی نقاط کلیک کنید؛ Enter/Esc برای پایان." },
            ["SELECT — click to add each object (click again to remove). Esc clears."] = new[]{ "SELECT — clic para añadir cada objeto (clic de nuevo para quitar). Esc limpia.", "SELECT — klicken zum Hinzufügen (erneut klicken zum Entfernen). Esc löscht.", "SELECT — щёлкайте, чтобы добавить (повторно — убрать). Esc сбрасывает.", "SELECT — ہر شے شامل کرنے کے لیے کلک کریں (دوبارہ کلک سے ہٹائیں)۔ Esc صاف کرے۔", "SELECT — انقر لإضافة كل عنصر (انقر مرة أخرى للإزالة). Esc يمسح.", "SELECT — ਹਰ ਵਸਤੂ ਜੋੜਨ ਲਈ ਕਲਿੱਕ ਕਰੋ (ਹਟਾਉਣ ਲਈ ਦੁਬਾਰਾ ਕਲਿੱਕ)। Esc ਸਾਫ਼ ਕਰੇ।", "SELECT — kliknij, aby dodać (ponownie, aby usunąć). Esc czyści.", "SELECT — cliciwch i ychwanegu (eto i dynnu). Esc yn clirio.", "SELECT — 点击添加每个对象 (再次点击移除)。Esc 清除。", "SELECT — cliquez pour ajouter chaque objet (recliquez pour retirer). Esc efface.", "SELECT — her nesneyi eklemek için tıklayın (kaldırmak için tekrar tıklayın). Esc temizler.", "SELECT — برای افزودن هر شیء کلیک کنید (برای حذف دوباره کلیک کنید). Esc پاک می‌کند." },
            ["ALIGNED DIM — first point:"] = new[]{ "ALIGNED DIM — primer punto:", "ALIGNED DIM — erster Punkt:", "ALIGNED DIM — первая точка:", "ALIGNED DIM — پہلا نقطہ:", "ALIGNED DIM — النقطة الأولى:", "ALIGNED DIM — ਪਹਿਲਾ ਬਿੰਦੂ:", "ALIGNED DIM — pierwszy punkt:", "ALIGNED DIM — pwynt cyntaf:", "ALIGNED DIM — 第一点：", "ALIGNED DIM — premier point :", "ALIGNED DIM — ilk nokta:", "ALIGNED DIM — نقطه اول:" },
            ["LINEAR DIM — first point:"] = new[]{ "LINEAR DIM — primer punto:", "LINEAR DIM — erster Punkt:", "LINEAR DIM — первая точка:", "LINEAR DIM — پہلا نقطہ:", "LINEAR DIM — النقطة الأولى:", "LINEAR DIM — ਪਹਿਲਾ ਬਿੰਦੂ:", "LINEAR DIM — pierwszy punkt:", "LINEAR DIM — pwynt cyntaf:", "LINEAR DIM — 第一点：", "LINEAR DIM — premier point :", "LINEAR DIM — ilk nokta:", "LINEAR DIM — نقطه اول:" },
            ["ANGULAR DIM — vertex point:"] = new[]{ "ANGULAR DIM — punto de vértice:", "ANGULAR DIM — Scheitelpunkt:", "ANGULAR DIM — точка вершины:", "ANGULAR DIM — رأس نقطہ:", "ANGULAR DIM — نقطة الرأس:", "ANGULAR DIM — ਸਿਖਰ ਬਿੰਦੂ:", "ANGULAR DIM — punkt wierzchołka:", "ANGULAR DIM — pwynt fertig:", "ANGULAR DIM — 顶点：", "ANGULAR DIM — sommet :", "ANGULAR DIM — köşe noktası:", "ANGULAR DIM — نقطه رأس:" },
            ["RADIUS DIM — click on a circle:"] = new[]{ "RADIUS DIM — clic en un círculo:", "RADIUS DIM — auf einen Kreis klicken:", "RADIUS DIM — щёлкните по кругу:", "RADIUS DIM — دائرے پر کلک کریں:", "RADIUS DIM — انقر على دائرة:", "RADIUS DIM — ਚੱਕਰ 'ਤੇ ਕਲਿੱਕ ਕਰੋ:", "RADIUS DIM — kliknij okrąg:", "RADIUS DIM — cliciwch ar gylch:", "RADIUS DIM — 点击圆：", "RADIUS DIM — cliquez sur un cercle :", "RADIUS DIM — bir daireye tıklayın:", "RADIUS DIM — روی یک دایره کلیک کنید:" },
            ["LINE — next point (Enter to end):"] = new[]{ "LINE — siguiente punto (Enter para terminar):", "LINE — nächster Punkt (Enter zum Beenden):", "LINE — следующая точка (Enter — конец):", "LINE — اگلا نقطہ (ختم کے لیے Enter):", "LINE — النقطة التالية (Enter للإنهاء):", "LINE — ਅਗਲਾ ਬਿੰਦੂ (ਖ਼ਤਮ ਲਈ Enter):", "LINE — następny punkt (Enter, aby zakończyć):", "LINE — pwynt nesaf (Enter i orffen):", "LINE — 下一点 (Enter 结束)：", "LINE — point suivant (Enter pour terminer) :", "LINE — sonraki nokta (bitirmek için Enter):", "LINE — نقطه بعدی (Enter برای پایان):" },
            ["CIRCLE — radius (click or type):"] = new[]{ "CIRCLE — radio (clic o escriba):", "CIRCLE — Radius (klicken oder eingeben):", "CIRCLE — радиус (клик или ввод):", "CIRCLE — رداس (کلک یا لکھیں):", "CIRCLE — نصف القطر (انقر أو اكتب):", "CIRCLE — ਅਰਧ ਵਿਆਸ (ਕਲਿੱਕ ਜਾਂ ਲਿਖੋ):", "CIRCLE — promień (kliknij lub wpisz):", "CIRCLE — radiws (cliciwch neu deipiwch):", "CIRCLE — 半径 (点击或输入)：", "CIRCLE — rayon (cliquez ou tapez) :", "CIRCLE — yarıçap (tıklayın veya yazın):", "CIRCLE — شعاع (کلیک کنید یا تایپ کنید):" },
            ["PLINE — next point (Enter to end, C to close):"] = new[]{ "PLINE — siguiente punto (Enter para terminar, C para cerrar):", "PLINE — nächster Punkt (Enter zum Beenden, C zum Schließen):", "PLINE — следующая точка (Enter — конец, C — замкнуть):", "PLINE — اگلا نقطہ (ختم کے لیے Enter، بند کے لیے C):", "PLINE — النقطة التالية (Enter للإنهاء، C للإغلاق):", "PLINE — ਅਗਲਾ ਬਿੰਦੂ (ਖ਼ਤਮ ਲਈ Enter, ਬੰਦ ਲਈ C):", "PLINE — następny punkt (Enter, aby zakończyć, C, aby zamknąć):", "PLINE — pwynt nesaf (Enter i orffen, C i gau):", "PLINE — 下一点 (Enter 结束, C 闭合)：", "PLINE — point suivant (Enter pour terminer, C pour fermer) :", "PLINE — sonraki nokta (bitirmek için Enter, kapatmak için C):", "PLINE — نقطه بعدی (Enter برای پایان، C برای بستن):" },
            ["SPOT LEVEL — click on the surface to read its level (Esc to stop)."] = new[]{ "SPOT LEVEL — clic en la superficie para leer su cota (Esc para parar).", "SPOT LEVEL — auf die Oberfläche klicken, um die Höhe abzulesen (Esc zum Beenden).", "SPOT LEVEL — щёлкните по поверхности, чтобы прочитать отметку (Esc — стоп).", "SPOT LEVEL — سطح پر کلک کر کے اس کی سطح پڑھیں (روکنے کے لیے Esc)۔", "SPOT LEVEL — انقر على السطح لقراءة منسوبه (Esc للإيقاف).", "SPOT LEVEL — ਸਤਹ 'ਤੇ ਕਲਿੱਕ ਕਰ ਕੇ ਇਸ ਦਾ ਲੈਵਲ ਪੜ੍ਹੋ (ਰੋਕਣ ਲਈ Esc)।", "SPOT LEVEL — kliknij powierzchnię, aby odczytać jej rzędną (Esc, aby zakończyć).", "SPOT LEVEL — cliciwch ar yr arwyneb i ddarllen ei lefel (Esc i atal).", "SPOT LEVEL — 点击曲面以读取其高程 (Esc 停止)。", "SPOT LEVEL — cliquez sur la surface pour lire son niveau (Esc pour arrêter).", "SPOT LEVEL — kotunu okumak için yüzeye tıklayın (durmak için Esc).", "SPOT LEVEL — برای خواندن ارتفاع روی سطح کلیک کنید (Esc برای توقف)." },
            // toggle-button content localized at runtime
            ["Ortho (F8)"] = new[]{ "Orto (F8)", "Ortho (F8)", "Орто (F8)", "آرتھو (F8)", "متعامد (F8)", "ਆਰਥੋ (F8)", "Orto (F8)", "Ortho (F8)", "正交 (F8)", "Ortho (F8)", "Orto (F8)", "متعامد (F8)" },
            ["Area (m²)"] = new[]{ "Área (m²)", "Fläche (m²)", "Площадь (m²)", "رقبہ (m²)", "المساحة (m²)", "ਖੇਤਰਫਲ (m²)", "Pole (m²)", "Arwynebedd (m²)", "面积 (m²)", "Aire (m²)", "Alan (m²)", "مساحت (m²)" },
            ["Recent ▾"] = new[]{ "Recientes ▾", "Zuletzt ▾", "Недавние ▾", "حالیہ ▾", "الأخيرة ▾", "ਹਾਲੀਆ ▾", "Ostatnie ▾", "Diweddar ▾", "最近 ▾", "Récents ▾", "Son ▾", "اخیر ▾" },
            ["Delete Surface"] = new[]{ "Eliminar superficie", "Fläche löschen", "Удалить поверхность", "سطح حذف کریں", "حذف السطح", "ਸਤਹ ਮਿਟਾਓ", "Usuń powierzchnię", "Dileu Arwyneb", "删除曲面", "Supprimer la surface", "Yüzeyi sil", "حذف سطح" },
            ["AREA — click the corners of the boundary; Enter/Esc to finish. (Or select a closed polyline / points first.)"] = new[]{ "AREA — clic en las esquinas del límite; Enter/Esc para terminar. (O seleccione antes una polilínea cerrada / puntos.)", "AREA — Ecken der Grenze anklicken; Enter/Esc zum Beenden. (Oder zuvor eine geschlossene Polylinie / Punkte wählen.)", "AREA — щёлкайте углы границы; Enter/Esc — конец. (Или сначала выберите замкнутую полилинию / точки.)", "AREA — باؤنڈری کے کونوں پر کلک کریں؛ ختم کے لیے Enter/Esc۔ (یا پہلے بند پولی لائن / پوائنٹس منتخب کریں۔)", "AREA — انقر زوايا الحدود؛ Enter/Esc للإنهاء. (أو حدد أولاً خطًا متعددًا مغلقًا / نقاطًا.)", "AREA — ਹੱਦ ਦੇ ਕੋਨਿਆਂ 'ਤੇ ਕਲਿੱਕ ਕਰੋ; ਖ਼ਤਮ ਲਈ Enter/Esc। (ਜਾਂ ਪਹਿਲਾਂ ਬੰਦ ਪੌਲੀਲਾਈਨ / ਬਿੰਦੂ ਚੁਣੋ।)", "AREA — kliknij narożniki granicy; Enter/Esc, aby zakończyć. (Lub najpierw zaznacz zamkniętą polilinię / punkty.)", "AREA — cliciwch gorneli'r ffin; Enter/Esc i orffen. (Neu dewiswch polyline caeedig / pwyntiau yn gyntaf.)", "AREA — 点击边界的各角点；Enter/Esc 结束。(或先选择闭合多段线／点。)", "AREA — cliquez les coins de la limite ; Enter/Esc pour terminer. (Ou sélectionnez d'abord une polyligne fermée / des points.)", "AREA — sınırın köşelerine tıklayın; bitirmek için Enter/Esc. (Veya önce kapalı bir poliline / noktalar seçin.)", "AREA — روی گوشه‌های مرز کلیک کنید؛ Enter/Esc برای پایان. (یا ابتدا یک پلی‌لاین بسته / نقاط را انتخاب کنید.)" },
        };

        /// <summary>Scouse wording, looked up by the English text; anything not
        /// listed here stays in English (see <see cref="Tr"/>).</summary>
        static readonly Dictionary<string, string> Sco = new()
        {
            ["Drawing"] = "Drawin'",
            ["Point Manager"] = "Points, La",
            ["About"] = "About Us",
            ["Diary"] = "Me Diary",
            ["Home"] = "'Ome",
            ["Annotate"] = "Scribble On",
            ["Survey"] = "Survey, La",
            ["File / View"] = "Gear / Gander",
            ["New"] = "New One, La",
            ["Open DXF…"] = "Open a DXF, La…",
            ["Open DWG…"] = "Open a DWG, La…",
            ["Recent ▾"] = "Recent Ones ▾",
            ["Save"] = "Bag It",
            ["Save As…"] = "Bag It As…",
            ["Print…"] = "Print It Out…",
            ["Sample"] = "Gizza Look",
            ["Theme"] = "Colours, La",
            ["Zoom fit"] = "Fit It On",
            ["Language"] = "Lingo",
            ["🌐 Language"] = "🌐 Lingo",
            ["Draw"] = "Get Drawin'",
            ["Line"] = "Line, La",
            ["Point"] = "Dot",
            ["Circle"] = "Roundy One",
            ["Polyline"] = "Wiggly Line",
            ["Arc"] = "Bendy Bit",
            ["Rectangle"] = "Boxy One",
            ["Pt style…"] = "Dot Style…",
            ["Modify"] = "Sort It Out",
            ["Move"] = "Shift It",
            ["Copy"] = "Do Another",
            ["Rotate"] = "Spin It",
            ["Offset"] = "Nudge It",
            ["Extend"] = "Stretch It",
            ["Divide"] = "Split It",
            ["Fillet"] = "Round the Corner",
            ["Explode"] = "Blow It Apart",
            ["Erase"] = "Rub It Out",
            ["Inquiry / Edit"] = "Nosey / Fettle",
            ["Identify"] = "Wharris It?",
            ["Area (m²)"] = "How Big (m²)",
            ["Select"] = "Grab It",
            ["Properties"] = "The Details",
            ["Scale"] = "Size It",
            ["Snap…"] = "Snap To…",
            ["Ortho (F8)"] = "Straight Up (F8)",
            ["Export Points"] = "Send Points Out",
            ["Undo"] = "Take It Back",
            ["Redo"] = "Do It Again",
            ["Text"] = "Writin'",
            ["Text edit"] = "Fix the Writin'",
            ["Label point"] = "Tag the Dot",
            ["Aligned"] = "Lined Up",
            ["Linear"] = "Straight",
            ["Angular"] = "Cornery",
            ["Radius"] = "Roundness",
            ["Dim style…"] = "Measure Style…",
            ["Dimensions"] = "Measurements",
            ["Paste"] = "Stick It On",
            ["Copy (base pt)"] = "Do Another (from 'ere)",
            ["Clipboard"] = "The Clip",
            ["Measure"] = "Measure Up",
            ["Inquiry"] = "Nosey",
            ["Build surface"] = "Make a Surface",
            ["Show/Hide"] = "Show/'Ide",
            ["Surface info"] = "Surface Gen",
            ["Contours…"] = "Contours, La…",
            ["Spot level"] = "Spot Height",
            ["Analyse"] = "Suss It Out",
            ["Volume Analysis…"] = "How Much Muck…",
            ["Cut & Fill…"] = "Dig & Dump…",
            ["Stockpiles…"] = "Muck Heaps…",
            ["Volumes"] = "How Much",
            ["Surfaces"] = "Surfaces, La",
            ["Breakline"] = "Break Line",
            ["Remove"] = "Get Rid",
            ["Edit…"] = "Fettle…",
            ["Import points…"] = "Bring Points In…",
            ["Import CSV"] = "Bring CSV In",
            ["Import DXF"] = "Bring DXF In",
            ["Export CSV"] = "Send CSV Out",
            ["Export to drawing"] = "Send to Drawin'",
            ["Add point"] = "Stick a Dot On",
            ["Delete Surface"] = "Bin the Surface",
            ["Layers"] = "Layers, La",
            ["Add"] = "Stick One On",
            ["Delete"] = "Bin It",
            ["Clear"] = "Wipe It",
            ["Command:"] = "Wharrayawantin':",
            ["Drawing loading…"] = "Drawin' loadin', 'ang about, la…",
            ["Type a command (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) or use the ribbon."] = "Type a command (LINE, CIRCLE, PLINE, ARC, MOVE, COPY, ROTATE, ID) or gizza click on the ribbon, la.",
            ["Wheel = zoom · middle-drag (or left-drag empty space) = pan · click a tool or type a command."] = "Wheel = zoom in an' out · middle-drag (or left-drag on empty) = shift about · click a tool or type summat, la.",
            ["POINT — click to place points (Esc to stop)."] = "DOT — click to plonk dots down (Esc to pack it in).",
            ["SELECT — click to add each object (click again to remove). Esc clears."] = "GRAB IT — click to grab each one (click again to let go). Esc lets the lot go.",
        };

        /// <summary>Each captured control with its original English text.</summary>
        static readonly Dictionary<DependencyObject, string> _orig = new();
        /// <summary>
        /// Set once by Apply after the first capture and never cleared, so the set of recorded
        /// controls is fixed from then on. Controls added to the tree later, or those under a
        /// different root passed to a later Apply, are not recorded and keep whatever text they
        /// were given. _orig keeps a reference to every recorded control for as long as the static
        /// class lives.
        /// </summary>
        static bool _captured;

        /// <summary>Translates an English text into the current language; falls back to the English.</summary>
        public static string Tr(string english)
        {
            // A null input gives an empty string rather than null, so the result can go straight
            // into Text or Content. An empty-string input is not special-cased: no table has an
            // empty key, so it comes back unchanged.
            if (english == null) return "";
            // Scouse is checked before the index lookup because "sco" sits at index 13 in Langs
            // while rows stop at column 11. Without this branch, idx − 1 = 12 would trip the
            // length guard below and English would always come back. Texts missing from Sco, such
            // as the LINE and CIRCLE prompts, stay in English.
            if (Current == "sco")
                return Sco.TryGetValue(english, out var sco) ? sco : english;
            // The position in Langs picks the column. With Current "fr", idx is 10, so the
            // "Drawing" row yields column 9, "Dessin". With "es", idx is 1, which yields column 0,
            // "Dibujo".
            int idx = Array.IndexOf(Langs, Current);
            // Catches "en" at index 0, and −1 for a code not in Langs; both return the English
            // unchanged. Since Apply only stores codes from Langs, this branch in practice handles
            // English.
            if (idx <= 0) return english;
            // Two fallbacks share one return: a text with no row, and a row with fewer columns
            // than the chosen language needs. For example, "Drawing loading…" has no row here, so
            // a German UI gets the English back from Tr. A short row returns English only for the
            // languages past its end and still serves the earlier ones.
            if (!Translations.TryGetValue(english, out var row) || idx - 1 >= row.Length) return english;
            // Subtracts one because Langs starts with "en", which has no column in the rows.
            return row[idx - 1];
        }

        /// <summary>Switches the UI under <paramref name="root"/> to <paramref name="lang"/>;
        /// an unknown code falls back to English.</summary>
        public static void Apply(DependencyObject root, string lang)
        {
            // On the first call, capture runs before Current changes, so it records whatever text
            // the controls hold at that moment. The recorded strings match English keys only if
            // the tree is still in English then. If the first Apply comes after text was changed
            // in some other way, those changed strings become the lookup keys.
            if (!_captured)
            {
                // Walks the whole logical tree below root once; later calls rely entirely on what
                // is recorded here.
                CaptureTree(root);
                // The flag is set after the walk, so if CaptureTree throws, the next Apply runs
                // the capture again. Repeated controls are written with the indexer, which
                // overwrites an existing entry instead of failing on the duplicate.
                _captured = true;
            }
            // An unknown or null lang falls back to "en" instead of throwing; Array.IndexOf just
            // returns −1 for it. The swap below still runs, so an unknown code resets every
            // translated control to its recorded English text.
            Current = Array.IndexOf(Langs, lang) >= 0 ? lang : "en";
            // Loops over every recorded control, not only those under the root passed on this
            // call.
            foreach (var kv in _orig)
            {
                // Only texts with a Translations row are rewritten. A "sco" text that has a Sco
                // entry but no row here, such as "Drawing loading…", keeps its recorded text. A
                // control whose recorded text has no row is never written, so any text set on it
                // after capture survives a language change. A control whose text has a row is
                // overwritten from the recorded English, which replaces any later change.
                if (Translations.ContainsKey(kv.Value))
                    SetText(kv.Key, Tr(kv.Value));
            }
        }

        /// <summary>
        /// Walks the logical tree depth-first from o and records each control carrying plain string
        /// text in _orig, with that text as its lookup key; recursion depth equals tree depth.
        /// Because it follows the logical tree, elements that exist only inside control templates
        /// are not visited. One example is the TextBlock a ContentPresenter generates for string
        /// content, so a button's label is recorded once, on the button itself.
        /// </summary>
        static void CaptureTree(DependencyObject o)
        {
            // The if/else chain records at most one entry per object, and only when the text is a
            // plain string. A Button whose Content is a panel or an image is skipped itself, but
            // the walk still descends into its logical children, so a TextBlock inside it is
            // recorded instead. CheckBox and RadioButton derive from ToggleButton and land in the
            // first branch. A TextBlock with null or empty Text is skipped, so blank blocks never
            // become keys.
            if (o is ToggleButton toggle && toggle.Content is string toggleText)
                _orig[toggle] = toggleText;
            else if (o is Button button && button.Content is string buttonText)
                _orig[button] = buttonText;
            else if (o is TextBlock textBlock && !string.IsNullOrEmpty(textBlock.Text))
                _orig[textBlock] = textBlock.Text;
            else if (o is TabItem tab && tab.Header is string header)
                _orig[tab] = header;

            // LogicalTreeHelper.GetChildren can yield plain objects as well as elements, for
            // example the string Content of a Button. That is why the loop filters by type before
            // recursing.
            foreach (object child in LogicalTreeHelper.GetChildren(o))
            {
                // Strings and other plain objects can be neither recorded nor walked, so only
                // DependencyObject children recurse.
                if (child is DependencyObject d)
                    CaptureTree(d);
            }
        }

        /// <summary>
        /// Dispatches on the same four types as CaptureTree and must stay in step with it. A type
        /// recorded there but not handled here would be captured and then never changed. Each call
        /// replaces the whole Content, Text or Header with the given string.
        /// </summary>
        static void SetText(DependencyObject o, string s)
        {
            // ToggleButton and Button both derive from ButtonBase but not from each other, so the
            // order of these tests does not change which branch a control takes. A CheckBox or
            // RadioButton reaches the first branch. Setting TextBlock.Text replaces any inline
            // formatting the block had with a single run of plain text.
            if (o is ToggleButton toggle) toggle.Content = s;
            else if (o is Button button) button.Content = s;
            else if (o is TextBlock textBlock) textBlock.Text = s;
            else if (o is TabItem tab) tab.Header = s;
        }
    }
}
