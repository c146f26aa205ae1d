/*
 * Builds localized HTML fragments for a meeting invitation: a join block with link, meeting ID and
 * password, and a dial-in block that lists phone numbers. Each template table maps a language
 * code, sometimes with an underscore region suffix such as pt_BR, to a string with numbered
 * placeholders and <br> line breaks. Both public methods look up the code in three steps: the
 * exact code, then its first two characters, then "en". They then fill the chosen template with
 * string.Format. FormatNumbers turns the dial-in list into one text block for the phone template's
 * first slot, and all tables are static and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DataModelsShared.RemoteMeeting;

//Used from https://support.zoom.us/hc/en-us/articles/200575259-Customizing-meeting-invite-messages/
namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Has no state apart from the lookup tables, so the methods need no setup before they are
    /// called.
    /// </summary>
    public static class ZoomLocalTranslations
    {
        /// <summary>
        /// Phone templates: {0} receives the block built by FormatNumbers, which already ends each
        /// number with &lt;br&gt;, and {1} receives the meeting ID. Its keys match those of the
        /// toll-free table, which GetTranslatedPhoneText reads with the indexer after a hit here.
        /// Some keys differ from the URL tables, for example "in" and "nl_NL" here against "id" and
        /// "nl" there, so one language code can resolve differently in each method.
        /// </summary>
        private static readonly Dictionary<string, string> _phoneLookup = new Dictionary<string, string> {
            { "en", "Phone Number(s):<br>{0}Meeting ID: {1}<br>" },
            { "bg", "Телефонни номера:<br>{0}ИД на среща: {1}<br>" },
            { "cs", "Telefonní číslo (čísla):<br>{0}ID schůzky: {1}<br>" },
            { "da", "Telefonnummer(numre):<br>{0}Møde-ID: {1}<br>" },
            { "de", "Telefonnummer(n):<br>{0}Meeting-ID: {1}<br>" },
            { "el", "Αριθμός/οί τηλεφώνου:<br>{0}Αναγνωριστικό συνάντησης: {1}<br>" },
            { "es", "Número(s) de teléfono:<br>{0}ID de reunión: {1}<br>" },
            { "es_MX", "Número(s) de teléfono:<br>{0}ID de reunión: {1}<br>" },
            { "fi", "Puhelinnumero(t):<br>{0}Kokoustunniste: {1}<br>" },
            { "fr", "Numéro(s) de téléphone:<br>{0}ID de réunion: {1}<br>" },
            { "hu", "Telefonszám(ok):<br>{0}Értekezlet azonosítója: {1}<br>" },
            { "in", "Nomor Telepon:<br>{0}ID Rapat: {1}<br>" },
            { "it", "Numeri di telefono:<br>{0}ID riunione: {1}<br>" },
            { "ja", "電話番号:<br>{0}ミーティング ID: {1}<br>" },
            { "ko", "전화 번호:<br>{0}회의 ID: {1}<br>" },
            { "nl_NL", "Telefoonnummer(s):<br>{0}Vergadering-id: {1}<br>" },
            { "pl", "Num. tel.:<br>{0}ID spotkania: {1}<br>" },
            { "pt_BR", "Número(s) de telefone:<br>{0}ID da reunião: {1}<br>" },
            { "ro", "Număr (numere) de telefon:<br>{0}ID întâlnire: {1}<br>" },
            { "ru", "Номера телефонов:<br>{0}ID конференции: {1}<br>" },
            { "sk", "Telefónne čísla:<br>{0}ID stretnutia: {1}<br>" },
            { "sv", "Telefonnummer:<br>{0}Mötes-ID: {1}<br>" },
            { "th", "หมายเลขโทรศัพท์:<br>{0}ID การประชุม: {1}<br>" },
            { "tr", "Telefon Numaraları:<br>{0}Toplantı ID'si: {1}<br>" },
            { "uk", "Номери телефонів:<br>{0}ID конференції: {1}<br>" },
            { "vi", "(Các) số điện thoại:<br>{0}ID cuộc họp: {1}<br>" },
            { "zh_CN", "电话号码：<br>{0}会议 ID：{1}<br>" },
            { "zh_TW", "電話號碼：<br>{0}會議識別碼：{1}<br>" },
            { "be", "Нумар(-ы) тэлефона:<br>{0}ID сустрэчы: {1}<br>" },
            { "bs", "Telefonski broj(evi):<br>{0}ID sastanka: {1}<br>" },
            { "et", "Telefoni number/numbrid:<br>{0}Koosoleku ID: {1}<br>" },
            { "ga", "Uimhir(eacha) Teileafóin:<br>{0}Uimhir Aitheantais an Chruinnithe: {1}<br>" },
            { "ka", "ტელეფონის ნომერი(ები):<br>{0}შეხვედრის ID: {1}<br>" },
            { "hr", "Telefonski broj(evi):<br>{0}ID sastanka: {1}<br>" },
            { "iw", "מספר(י) טלפון:<br>{0}מזהה הפגישה: {1}<br>" },
            { "lv", "Tālruņa numurs(-i):<br>{0}Sapulces ID: {1}<br>" },
            { "lt", "Telefono numeris (-iai):<br>{0}Susitikimo ID kodas: {1}<br>" },
            { "mk", "Телефонски број(еви):<br>{0}ID на состанок:: {1}<br>" },
            { "no", "Telefonnummer(e):<br>{0}Møte-ID: {1}<br>" },
            { "pt_PT", "Número(s) de Telefone:<br>{0}ID da Reunião: {1}<br>" },
            { "sl", "Telefonska številka(e):<br>{0}ID sestanka: {1}<br>" },
            { "sr", "Broj(evi) telefona:<br>{0}ID sastanka: {1}<br>" },
        };

        /// <summary>
        /// Join templates used when no Zoom link is given: {0} join link, {1} meeting ID, {2}
        /// password. The Zoom link and Zoom meeting ID passed by GetTranslatedUrlText go unused,
        /// because these strings have no {3} or {4}.
        /// </summary>
        private static Dictionary<string, string> _shortUrlLookup = new Dictionary<string, string> {
            { "en", "Join Meeting {0}<br>Meeting ID: {1}<br>Password: {2}<br>" },
            { "bg", "Присъедини се към срещата {0}<br>ИД на среща: {1}<br>Парола: {2}<br>" },
            { "cs", "Připojit ke schůzce {0}<br>ID schůzky: {1}<br>Heslo: {2}<br>" },
            { "da", "Deltag i møde {0}<br>Møde-ID: {1}<br>Adgangskode: {2}<br>" },
            { "de", "An Besprechung teilnehmen {0}<br>Meeting-ID: {1}<br>Passwort: {2}<br>" },
            { "el", "Συμμετοχή στη σύσκεψη {0}<br>Αναγνωριστικό συνάντησης: {1}<br>Κωδικός πρόσβασης: {2}<br>" },
            { "es", "Participar en reunión {0}<br>ID de reunión: {1}<br>Contraseña: {2}<br>" },
            { "es_MX", "Participar en reunión {0}<br>ID de reunión: {1}<br>Contraseña: {2}<br>" },
            { "fi", "Osallistu kokoukseen {0}<br>Kokoustunniste: {1}<br>Salasana: {2}<br>" },
            { "fr", "Rejoindre une réunion {0}<br>ID de réunion: {1}<br>Mot de passe: {2}<br>" },
            { "hu", "Csatlakozás az értekezlethez {0}<br>Értekezlet azonosítója: {1}<br>Jelszó: {2}<br>" },
            { "id", "Ikuti Rapat {0}<br>ID Rapat: {1}<br>Kata sandi: {2}<br>" },
            { "it", "Partecipi alla riunione {0}<br>ID riunione: {1}<br>Password: {2}<br>" },
            { "ja", "会議に参加する {0}<br>ミーティング ID: {1}<br>パスワード: {2}<br>" },
            { "ko", "회의 참여 {0}<br>회의 ID: {1}<br>비밀번호: {2}<br>" },
            { "nl", "Deelnemen aan bijeenkomst {0}<br>Vergadering-id: {1}<br>Wachtwoord: {2}<br>" },
            { "pl", "Dołącz do spotkania {0}<br>ID spotkania: {1}<br>Hasło: {2}<br>" },
            { "pt_BR", "Participar de reunião {0}<br>ID da reunião: {1}<br>Senha: {2}<br>" },
            { "ro", "Alăturare la ședință {0}<br>ID întâlnire: {1}<br>Parolă: {2}<br>" },
            { "ru", "Присоединиться к конференции {0}<br>ID конференции: {1}<br>Пароль: {2}<br>" },
            { "sk", "Zúčastniť sa stretnutia {0}<br>ID stretnutia: {1}<br>Heslo: {2}<br>" },
            { "sv", "Anslut till möte {0}<br>Mötes-ID: {1}<br>Lösenord: {2}<br>" },
            { "th", "เข้าร่วมการประชุม {0}<br>ID การประชุม: {1}<br>รหัสผ่าน: {2}<br>" },
            { "tr", "Toplantıya Katıl {0}<br>Toplantı ID'si: {1}<br>Parola: {2}<br>" },
            { "uk", "Приєднатися до конференції {0}<br>ID конференції: {1}<br>Пароль: {2}<br>" },
            { "vi", "Tham dự cuộc họp {0}<br>ID cuộc họp: {1}<br>Mật khẩu: {2}<br>" },
            { "zh_CN", "加入会议 {0}<br>会议 ID：{1}<br>密码：{2}<br>" },
            { "zh_TW", "加入會議 {0}<br>會議識別碼：{1}<br>密碼：{2}<br>" },
            { "be", "Далучыцца да сустрэчы {0}<br>ID сустрэчы: {1}<br>Пароль: {2}<br>" },
            { "bs", "Pridružite se sastanku {0}<br>ID sastanka: {1}<br>Lozinka: {2}<br>" },
            { "et", "Liitu koosolekuga {0}<br>Koosoleku ID: {1}<br>Salasõna: {2}<br>" },
            { "fl", "Deelnemen aan vergadering {0}<br>Vergadering-ID: {1}<br>Wachtwoord: {2}<br>" },
            { "ga", "Téigh isteach sa Chruinniú {0}<br>Uimhir Aitheantais an Chruinnithe: {1}<br>Pasfhocal: {2}<br>" },
            { "ka", "შეუერთდით შეხვედრას {0}<br>შეხვედრის ID: {1}<br>პაროლი: {2}<br>" },
            { "hr", "Pridružite se sastanku {0}<br>ID sastanka: {1}<br>Zaporka: {2}<br>" },
            { "iw", "הצטרף לפגישה {0}<br>מזהה הפגישה: {1}<br>סיסמה: {2}<br>" },
            { "lv", "Pievienoties sapulcei {0}<br>Sapulces ID: {1}<br>Parole: {2}<br>" },
            { "lt", "Prisijungti prie susitikimo {0}<br>Susitikimo ID kodas: {1}<br>Slaptažodis: {2}<br>" },
            { "mk", "Придружете се на состанокот {0}<br>ID на состанок: {1}<br>Лозинка: {2}<br>" },
            { "no", "Bli med i møtet {0}<br>Møte-ID: {1}<br>Passord: {2}<br>" },
            { "pt_PT", "Entre na Reunião {0}<br>ID da Reunião: {1}<br>Palavra-passe: {2}<br>" },
            { "sl", "Pridružite se sestanku {0}<br>ID sestanka: {1}<br>Geslo: {2}<br>" },
            { "sr", "Pridružite se sastanku {0}<br>ID sastanka: {1}<br>Lozinka: {2}<br>" },
        };

        /// <summary>
        /// Full join templates: the same three slots as the short table, then a second paragraph
        /// with {3} the Zoom link and {4} the Zoom meeting ID, with the password {2} repeated. Its
        /// keys are the same as the short table's, so a given code falls back the same way in both.
        /// </summary>
        private static Dictionary<string, string> _urlLookup = new Dictionary<string, string> {
            { "en", "Join Meeting {0}<br>Meeting ID: {1}<br>Password: {2}<br><br>If you prefer to join using Zoom {3}<br>Zoom Meeting ID: {4}<br>Password: {2}<br>" },
            { "bg", "Присъедини се към срещата {0}<br>ИД на среща: {1}<br>Парола: {2}<br><br>Ако предпочитате да се присъедините чрез Zoom {3}<br>ИД на среща в Zoom: {4}<br>Парола: {2}<br>" },
            { "cs", "Připojit ke schůzce {0}<br>ID schůzky: {1}<br>Heslo: {2}<br><br>Pokud se chcete připojit pomocí aplikace Zoom {3}<br>ID schůzky v aplikaci Zoom: {4}<br>Heslo: {2}<br>" },
            { "da", "Deltag i møde {0}<br>Møde-ID: {1}<br>Adgangskode: {2}<br><br>Hvis du foretrækker at bruge Zoom {3}<br>Zoom-møde-ID: {4}<br>Adgangskode: {2}<br>" },
            { "de", "An Besprechung teilnehmen {0}<br>Meeting-ID: {1}<br>Passwort: {2}<br><br>Falls Sie Zoom gerne nutzen möchten {3}<br>Zoom-Meeting-ID: {4}<br>Passwort: {2}<br>" },
            { "el", "Συμμετοχή στη σύσκεψη {0}<br>Αναγνωριστικό συνάντησης: {1}<br>Κωδικός πρόσβασης: {2}<br><br>Αν προτιμάτε να συμμετάσχετε μέσω Zoom {3}<br>Αναγνωριστικό συνάντησης Zoom: {4}<br>Κωδικός πρόσβασης: {2}<br>" },
            { "es", "Participar en reunión {0}<br>ID de reunión: {1}<br>Contraseña: {2}<br><br>Si prefiere unirse mediante Zoom {3}<br>ID de reunión de Zoom: {4}<br>Contraseña: {2}<br>" },
            { "es_MX", "Participar en reunión {0}<br>ID de reunión: {1}<br>Contraseña: {2}<br><br>Si prefiere unirse mediante Zoom {3}<br>ID de reunión de Zoom: {4}<br>Contraseña: {2}<br>" },
            { "fi", "Osallistu kokoukseen {0}<br>Kokoustunniste: {1}<br>Salasana: {2}<br><br>Jos haluat liittyä käyttämällä Zoomia {3}<br>Zoom-kokoustunniste: {4}<br>Salasana: {2}<br>" },
            { "fr", "Rejoindre une réunion {0}<br>ID de réunion: {1}<br>Mot de passe: {2}<br><br>Si vous préférez rejoindre à l'aide de Zoom {3}<br>ID de réunion Zoom: {4}<br>Mot de passe: {2}<br>" },
            { "hu", "Csatlakozás az értekezlethez {0}<br>Értekezlet azonosítója: {1}<br>Jelszó: {2}<br><br>Ha inkább a Zoom alkalmazással csatlakozna {3}<br>Zoom értekezlet azonosítója: {4}<br>Jelszó: {2}<br>" },
            { "id", "Ikuti Rapat {0}<br>ID Rapat: {1}<br>Kata sandi: {2}<br><br>Jika Anda memilih bergabung menggunakan Zoom {3}<br>ID Rapat Zoom: {4}<br>Kata sandi: {2}<br>" },
            { "it", "Partecipi alla riunione {0}<br>ID riunione: {1}<br>Password: {2}<br><br>Se preferisce partecipare con Zoom {3}<br>ID riunione Zoom: {4}<br>Password: {2}<br>" },
            { "ja", "会議に参加する {0}<br>ミーティング ID: {1}<br>パスワード: {2}<br><br>Zoom での参加をご希望の場合 {3}<br>Zoom ミーティング ID: {4}<br>パスコード: {2}<br>" },
            { "ko", "회의 참여 {0}<br>회의 ID: {1}<br>비밀번호: {2}<br><br>Zoom을 이용해 참여하기를 원하는 경우 {3}<br>Zoom 회의 ID: {4}<br>비밀번호: {2}<br>" },
            { "nl", "Deelnemen aan bijeenkomst {0}<br>Vergadering-id: {1}<br>Wachtwoord: {2}<br><br>Als u liever deelneemt in Zoom {3}<br>Vergadering-id Zoom: {4}<br>Wachtwoord: {2}<br>" },
            { "pl", "Dołącz do spotkania {0}<br>ID spotkania: {1}<br>Hasło: {2}<br><br>Jeśli wolisz dołączyć za pomocą aplikacji Zoom {3}<br>ID spotkania Zoom: {4}<br>Hasło: {2}<br>" },
            { "pt_BR", "Participar de reunião {0}<br>ID da reunião: {1}<br>Senha: {2}<br><br>Se preferir participar usando o Zoom {3}<br>ID da reunião no Zoom: {4}<br>Senha: {2}<br>" },
            { "ro", "Alăturare la ședință {0}<br>ID întâlnire: {1}<br>Parolă: {2}<br><br>Dacă preferați să participați utilizând Zoom {3}<br>ID întâlnire Zoom: {4}<br>Parolă: {2}<br>" },
            { "ru", "Присоединиться к конференции {0}<br>ID конференции: {1}<br>Пароль: {2}<br><br>Если вы хотите присoединиться с помощью Zoom {3}<br>ID конференции Zoom: {4}<br>Пароль: {2}<br>" },
            { "sk", "Zúčastniť sa stretnutia {0}<br>ID stretnutia: {1}<br>Heslo: {2}<br><br>Ak sa chcete radšej pripojiť cez Zoom {3}<br>ID stretnutia na Zoom: {4}<br>Heslo: {2}<br>" },
            { "sv", "Anslut till möte {0}<br>Mötes-ID: {1}<br>Lösenord: {2}<br><br>Om du föredrar att ansluta genom att använda Zoom {3}<br>Zoom Mötes-ID: {4}<br>Lösenord: {2}<br>" },
            { "th", "เข้าร่วมการประชุม {0}<br>ID การประชุม: {1}<br>รหัสผ่าน: {2}<br><br>หากคุณต้องการเข้าร่วมโดยใช้ Zoom {3}<br>ID การประชุมของ Zoom: {4}<br>รหัสผ่าน: {2}<br>" },
            { "tr", "Toplantıya Katıl {0}<br>Toplantı ID'si: {1}<br>Parola: {2}<br><br>Zoom aracılığıyla katılmak istiyorsanız {3}<br>Zoom Toplantı ID'si: {4}<br>Parola: {2}<br>" },
            { "uk", "Приєднатися до конференції {0}<br>ID конференції: {1}<br>Пароль: {2}<br><br>Якщо ви хочете приєднатися за допомогою Zoom {3}<br>ID конференції Zoom: {4}<br>Пароль: {2}<br>" },
            { "vi", "Tham dự cuộc họp {0}<br>ID cuộc họp: {1}<br>Mật khẩu: {2}<br><br>Nếu Bác Sĩ muốn tham dự bằng Zoom {3}<br>ID cuộc họp Zoom: {4}<br>Mật khẩu: {2}<br>" },
            { "zh_CN", "加入会议 {0}<br>会议 ID：{1}<br>密码：{2}<br><br>如果您更愿意使用 Zoom 加入会议 {3}<br>Zoom 会议 ID：{4}<br>密码：{2}<br>" },
            { "zh_TW", "加入會議 {0}<br>會議識別碼：{1}<br>密碼：{2}<br><br>若您想使用 Zoom 加入會議 {3}<br>Zoom 會議識別碼：{4}<br>密碼：{2}<br>" },
            { "be", "Далучыцца да сустрэчы {0}<br>ID сустрэчы: {1}<br>Пароль: {2}<br><br>Калі вы хочаце далучыцца з выкарыстаннем Zoom {3}<br>ID сустрэчы Zoom: {4}<br>Пароль: {2}<br>" },
            { "bs", "Pridružite se sastanku {0}<br>ID sastanka: {1}<br>Lozinka: {2}<br><br>Ako želite da se pridružite koristeći Zoom {3}<br>ID Zoom sastanka: {4}<br>Lozinka: {2}<br>" },
            { "et", "Liitu koosolekuga {0}<br>Koosoleku ID: {1}<br>Salasõna: {2}<br><br>Kui soovid liituda kasutades Zoomi {3}<br>Zoomi koosoleku ID: {4}<br>Salasõna: {2}<br>" },
            { "fl", "Deelnemen aan vergadering {0}<br>Vergadering-ID: {1}<br>Wachtwoord: {2}<br><br>Als u liever deelneemt via Zoom {3}<br>Zoom vergadering-ID: {4}<br>Wachtwoord: {2}<br>" },
            { "ga", "Téigh isteach sa Chruinniú {0}<br>Uimhir Aitheantais an Chruinnithe: {1}<br>Pasfhocal: {2}<br><br>Más fearr leat dul isteach ann trí Zoom a úsáid {3}<br>Uimhir Aitheantais an Chruinnithe ar Zoom: {4}<br>Pasfhocal: {2}<br>" },
            { "ka", "შეუერთდით შეხვედრას {0}<br>შეხვედრის ID: {1}<br>პაროლი: {2}<br><br>თუ გირჩევნიათ შეუერთდეთ შეხვედრას Zoom-ის მეშვეობით {3}<br>Zoom-შეხვედრის ID: {4}<br>პაროლი: {2}<br>" },
            { "hr", "Pridružite se sastanku {0}<br>ID sastanka: {1}<br>Zaporka: {2}<br><br>Ako se radije želite pridružiti putem Zooma {3}<br>ID Zoom sastanka: {4}<br>Zaporka: {2}<br>" },
            { "iw", "הצטרף לפגישה {0}<br>מזהה הפגישה: {1}<br>סיסמה: {2}<br><br>אם אתם מעדיפים להצטרף באמצעות br>{3} Zoom> מזהה הפגישה ב-br>{4} :Zoom>סיסמה: {2}<br>" },
            { "lv", "Pievienoties sapulcei {0}<br>Sapulces ID: {1}<br>Parole: {2}<br><br>Ja vēlaties pievienoties izmantojot Zoom {3}<br>Zoom sapulces ID: {4}<br>Parole: {2}<br>" },
            { "lt", "Prisijungti prie susitikimo {0}<br>Susitikimo ID kodas: {1}<br>Slaptažodis: {2}<br><br>Jei pageidaujate prisijungti naudodami Zoom {3}<br>Zoom susitikimo ID kodas: {4}<br>Slaptažodis: {2}<br>" },
            { "mk", "Придружете се на состанокот {0}<br>ID на состанок: {1}<br>Лозинка: {2}<br><br>Ако претпочитате да се придружите преку Zoom {3}<br>ID на Zoom состанок: {4}<br>Лозинка: {2}<br>" },
            { "no", "Bli med i møtet {0}<br>Møte-ID: {1}<br>Passord: {2}<br><br>Hvis du foretrekker å bli med ved hjelp av Zoom {3}<br>Zoom møte-ID: {4}<br>Passord: {2}<br>" },
            { "pt_PT", "Entre na Reunião {0}<br>ID da Reunião: {1}<br>Palavra-passe: {2}<br><br>Se preferir entrar utilizando Zoom {3}<br>ID da Reunião Zoom: {4}<br>Palavra-passe: {2}<br>" },
            { "sl", "Pridružite se sestanku {0}<br>ID sestanka: {1}<br>Geslo: {2}<br><br>Če se želite pridružiti prek Zooma {3}<br>ID Zoom sestanka: {4}<br>Geslo: {2}<br>" },
            { "sr", "Pridružite se sastanku {0}<br>ID sastanka: {1}<br>Lozinka: {2}<br><br>Ako želite da se pridružite putem Zoom-a {3}<br>ID Zoom sastanka: {4}<br>Lozinka: {2}<br>" },
        };

        //Used from https://support.zoom.us/hc/en-us/articles/200253259-Live-Meeting-Reminder-Email-Sample/
        private static readonly Dictionary<string, string> _tollFreeLookup = new Dictionary<string, string> {
            { "en", "Toll Free" },
            { "bg", "Безплатно" },
            { "cs", "Bez poplatku" },
            { "da", "Uden gebyrer" },
            { "de", "Gebührenfrei" },
            { "el", "Χωρίς χρέωση" },
            { "es", "Llamada gratuita" },
            { "es_MX", "Llamada gratuita" },
            { "fi", "Maksuton" },
            { "fr", "Numéro gratuit" },
            { "hu", "Díjmentes" },
            { "in", "Bebas Pulsa" },
            { "it", "Numero verde" },
            { "ja", "フリーダイヤル" },
            { "ko", "무료 전화" },
            { "nl_NL", "Gratis nummer" },
            { "pl", "Połączenie bezpłatne" },
            { "pt_BR", "Ligação gratuita" },
            { "ro", "Fără taxă" },
            { "ru", "Бесплатный" },
            { "sk", "Bezplatné" },
            { "sv", "Avgiftsfritt" },
            { "th", "โทรฟรี" },
            { "tr", "Ücretsiz" },
            { "uk", "Безкоштовний" },
            { "vi", "Miễn cước phí" },
            { "zh_CN", "免费电话" },
            { "zh_TW", "免費電話" },
            { "be", "Бясплатны" },
            { "bs", "Besplatno" },
            { "et", "Maksuvabalt" },
            { "ga", "Dola saor in aisce" },
            { "ka", "ზარი უფასოა" },
            { "hr", "Besplatni" },
            { "iw", "שיחת חינם" },
            { "lv", "Bezmaksas" },
            { "lt", "Nemokamas numeris" },
            { "mk", "Бесплатен" },
            { "no", "Gratis" },
            { "pt_PT", "Chamada Gratuita" },
            { "sl", "Brez pristojbine" },
            { "sr", "Besplatan poziv" },
        };

        /// <summary>
        /// Picks the full or short template table, then resolves the language in three steps.
        /// Example: "es_AR" has no exact entry, so "es" is tried and matches Spanish; "xx_YY"
        /// misses both and gets English. Keys are compared case-sensitively, so "PT_BR" misses
        /// "pt_BR", then "PT" misses too, and English is used. languageCode must be non-null and at
        /// least two characters long. A null code throws at the first TryGetValue, and a shorter
        /// code throws in Substring once the exact lookup misses.
        /// </summary>
        public static string GetTranslatedUrlText(string languageCode, string joinMeetingUrl, string meetingId, string passText, string zoomUrl, string zoomMeetingId) {
            // Receives the matched template; nullable because TryGetValue leaves it null on a
            // miss.
            string? zoomText;
            Dictionary<string, string> lookupDict = _urlLookup;

            // A null or empty Zoom link selects the short table, so the Zoom paragraph is dropped
            // rather than shown with an empty link.
            if (string.IsNullOrEmpty(zoomUrl)) {
                lookupDict = _shortUrlLookup;
            }

            // Try format with full culture code (e.g. pt_BR, es_MX)
            if (lookupDict.TryGetValue(languageCode, out zoomText)) {
                // All five values are passed every time; each template uses only the slots it
                // contains, and string.Format ignores the extra arguments. A null value renders as
                // empty text.
                return (string.Format(zoomText, [joinMeetingUrl, meetingId, passText, zoomUrl, zoomMeetingId]));
            }

            // Try format with just the language code (e.g. pt, es)
            if (lookupDict.TryGetValue(languageCode.Substring(0, 2), out zoomText)) {
                // Reached when the region part is not in the table, e.g. "nl_NL" matches "nl"
                // here.
                return (string.Format(zoomText, [joinMeetingUrl, meetingId, passText, zoomUrl, zoomMeetingId]));
            }

            // Else, try default English
            if (lookupDict.TryGetValue("en", out zoomText)) {
                // Both URL tables contain "en", so this branch catches every code that missed the
                // first two lookups.
                return (string.Format(zoomText, [joinMeetingUrl, meetingId, passText, zoomUrl, zoomMeetingId]));
            }

            // Reached only if "en" were absent from the selected table.
            return string.Empty;
        }

        /// <summary>
        /// Builds the dial-in block with the same three-step language resolution as
        /// GetTranslatedUrlText and the same requirements on languageCode. The toll-free label for
        /// the matched key goes to FormatNumbers, whose output fills {0} beside the meeting ID in
        /// {1}. Example: "es_MX" matches exactly and uses "Llamada gratuita", and "es_AR" falls
        /// back to "es". "nl_BE" finds no "nl" key in this table and gets English, even though the
        /// URL text for the same code is Dutch.
        /// </summary>
        public static string GetTranslatedPhoneText(string languageCode, List<ZoomDialInInfo> phoneNumbers, string meetingId) {
            // Returns null, not an empty string, when there is nothing to list; the language code
            // is not examined in that case.
            if (phoneNumbers == null || phoneNumbers.Count == 0) {
                return null;
            }

            string countryTelephoneNumbers;
            string tollFreeText;

            // Try format with full culture code (e.g. pt_BR, es_MX)
            if (_phoneLookup.TryGetValue(languageCode, out countryTelephoneNumbers)) {
                // Locale augmented, number, with ID
                tollFreeText = _tollFreeLookup[languageCode];
                // The toll-free indexer finds the same key because both tables share one key set.
                // A language added to the phone table without a toll-free entry would make this
                // throw KeyNotFoundException.
                return String.Format(countryTelephoneNumbers, FormatNumbers(phoneNumbers, tollFreeText), meetingId);
            }

            // Try format with just the language code (e.g. pt, es)
            if (_phoneLookup.TryGetValue(languageCode.Substring(0, 2), out countryTelephoneNumbers)) {
                // Locale augmented, number, with ID
                tollFreeText = _tollFreeLookup[languageCode.Substring(0, 2)];
                // The same two-character key is used for both tables, so the heading and the
                // toll-free label stay in one language.
                return String.Format(countryTelephoneNumbers, FormatNumbers(phoneNumbers, tollFreeText), meetingId);
            }

            // Else, try default English
            if (_phoneLookup.TryGetValue("en", out countryTelephoneNumbers)) {
                // Locale augmented, number, with ID
                tollFreeText = _tollFreeLookup["en"];
                // English fallback; both the phone and toll-free tables contain "en".
                return String.Format(countryTelephoneNumbers, FormatNumbers(phoneNumbers, tollFreeText), meetingId);
            }

            // Reached only if "en" were absent from the phone table; distinct from the null
            // returned for an empty number list.
            return string.Empty;
        }

        /// <summary>
        /// Walks the numbers in list order and appends one line per usable entry, each ending in
        /// &lt;br&gt;. Example: FormattedNumber "123 456", CountryName "Canada", empty City, Type
        /// "tollfree" and label "Toll Free" give "123 456 (Canada Toll Free)&lt;br&gt;". The same
        /// number with no country, city or toll-free type gives "123 456&lt;br&gt;". If no entry
        /// has a number, the result is empty and the template shows its heading straight above the
        /// meeting ID line.
        /// </summary>
        private static string FormatNumbers(List<ZoomDialInInfo> phoneNumbers, string TollFreeText) {
            // Return the number(s) in a list, with country, city, and toll free info if provided
            StringBuilder s = new StringBuilder();
            // Nothing is sorted or deduplicated, so a repeated number is listed twice.
            foreach (ZoomDialInInfo number in phoneNumbers) {
                // Entries without a formatted number are skipped entirely, even when country or
                // city is set.
                if (!String.IsNullOrEmpty(number.FormattedNumber)) {
                    // build optional (Country City Toll Free) string
                    List<string> ccList = new();
                    // Country is added before city, and the toll-free label comes last, which sets
                    // the order inside the parentheses.
                    if (!String.IsNullOrEmpty(number.CountryName)) ccList.Add(number.CountryName);
                    if (!String.IsNullOrEmpty(number.City)) ccList.Add(number.City);
                    // Only the exact lowercase type "tollfree" adds the label; any other type,
                    // including null, adds nothing.
                    if (number.Type == "tollfree") ccList.Add(TollFreeText);

                    // Parentheses are written only when at least one detail was collected, so a
                    // bare number never gets an empty "()".
                    if (ccList.Count > 0) {
                        // Details are joined with single spaces, so "Canada" and "Toronto" become
                        // "(Canada Toronto)".
                        s.Append($"{number.FormattedNumber} ({String.Join(' ', ccList)})<br>");
                    } else {
                        s.Append($"{number.FormattedNumber}<br>");
                    }
                }
            }
            // The returned text goes into the phone template's {0}; since each line ends with
            // <br>, the meeting ID starts on a new line.
            return s.ToString();
        }
    }
}
