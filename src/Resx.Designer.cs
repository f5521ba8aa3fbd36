namespace EvsaVia {
    /// <summary>
    ///   Une classe de ressource fortement typée pour des recherches de chaînes localisées, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resx : global::System.ComponentModel.INotifyPropertyChanged {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private global::System.Globalization.CultureInfo resourceCulture;

        private static Resx instance;

        public Resx()
        {
            resourceCulture = global::System.Threading.Thread.CurrentThread.CurrentCulture;    
        }

        public static Resx Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Resx();
                }
                return instance;
            }
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvsaVia.Resx", typeof(Resx).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à by.
        /// </summary>
        public string About_By {
            get {
                return ResourceManager.GetString("About_By");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à About de.
        /// </summary>
        public string About_Title {
            get {
                return ResourceManager.GetString("About_Title");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à with.
        /// </summary>
        public string About_With {
            get {
                return ResourceManager.GetString("About_With");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Commenter.
        /// </summary>
        public string Comment_AddComment {
            get {
                return ResourceManager.GetString("Comment_AddComment");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous devez vous connecter au réseau pour pouvoir ajouter un  commentaire au site. Cliquest sur &quot;ajouter un commentaire&quot;  pour vous connecter au réseau.
        /// </summary>
        public string Comment_NeedToBeConnected {
            get {
                return ResourceManager.GetString("Comment_NeedToBeConnected");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} de {1}.
        /// </summary>
        public string Detail_At {
            get {
                return ResourceManager.GetString("Detail_At");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voir les commentaires.
        /// </summary>
        public string Detail_CommentView {
            get {
                return ResourceManager.GetString("Detail_CommentView");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voir la page HTML.
        /// </summary>
        public string Detail_HtmlView {
            get {
                return ResourceManager.GetString("Detail_HtmlView");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Marquer comme lu.
        /// </summary>
        public string Detail_MarkAsRead {
            get {
                return ResourceManager.GetString("Detail_MarkAsRead");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Marquer comme non lu.
        /// </summary>
        public string Detail_MarkAsUnread {
            get {
                return ResourceManager.GetString("Detail_MarkAsUnread");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voir la page mobile.
        /// </summary>
        public string Detail_MobileView {
            get {
                return ResourceManager.GetString("Detail_MobileView");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Téléchargement des flux RSS....
        /// </summary>
        public string DownloadingFeeds {
            get {
                return ResourceManager.GetString("DownloadingFeeds");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} jour....
        /// </summary>
        public string Ellapsed_Day {
            get {
                return ResourceManager.GetString("Ellapsed_Day");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} jours....
        /// </summary>
        public string Ellapsed_Days {
            get {
                return ResourceManager.GetString("Ellapsed_Days");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} heure....
        /// </summary>
        public string Ellapsed_Hour {
            get {
                return ResourceManager.GetString("Ellapsed_Hour");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} heures....
        /// </summary>
        public string Ellapsed_Hours {
            get {
                return ResourceManager.GetString("Ellapsed_Hours");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} minute....
        /// </summary>
        public string Ellapsed_Minute {
            get {
                return ResourceManager.GetString("Ellapsed_Minute");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} minutes....
        /// </summary>
        public string Ellapsed_Minutes {
            get {
                return ResourceManager.GetString("Ellapsed_Minutes");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} mois....
        /// </summary>
        public string Ellapsed_Month {
            get {
                return ResourceManager.GetString("Ellapsed_Month");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} mois....
        /// </summary>
        public string Ellapsed_Months {
            get {
                return ResourceManager.GetString("Ellapsed_Months");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} seconde....
        /// </summary>
        public string Ellapsed_Second {
            get {
                return ResourceManager.GetString("Ellapsed_Second");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} secondes....
        /// </summary>
        public string Ellapsed_Seconds {
            get {
                return ResourceManager.GetString("Ellapsed_Seconds");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} semaine....
        /// </summary>
        public string Ellapsed_Week {
            get {
                return ResourceManager.GetString("Ellapsed_Week");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} semaines....
        /// </summary>
        public string Ellapsed_Weeks {
            get {
                return ResourceManager.GetString("Ellapsed_Weeks");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à jour.
        /// </summary>
        public string Time_Day {
            get {
                return ResourceManager.GetString("Time_Day");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à jours.
        /// </summary>
        public string Time_Days {
            get {
                return ResourceManager.GetString("Time_Days");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à heure.
        /// </summary>
        public string Time_Hour {
            get {
                return ResourceManager.GetString("Time_Hour");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à heures.
        /// </summary>
        public string Time_Hours {
            get {
                return ResourceManager.GetString("Time_Hours");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à minute.
        /// </summary>
        public string Time_Minute {
            get {
                return ResourceManager.GetString("Time_Minute");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à minutes.
        /// </summary>
        public string Time_Minutes {
            get {
                return ResourceManager.GetString("Time_Minutes");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à mois.
        /// </summary>
        public string Time_Month {
            get {
                return ResourceManager.GetString("Time_Month");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à mois.
        /// </summary>
        public string Time_Months {
            get {
                return ResourceManager.GetString("Time_Months");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à seconde.
        /// </summary>
        public string Time_Second {
            get {
                return ResourceManager.GetString("Time_Second");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à secondes.
        /// </summary>
        public string Time_Seconds {
            get {
                return ResourceManager.GetString("Time_Seconds");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à semaine.
        /// </summary>
        public string Time_Week {
            get {
                return ResourceManager.GetString("Time_Week");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à semaines.
        /// </summary>
        public string Time_Weeks {
            get {
                return ResourceManager.GetString("Time_Weeks");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à année.
        /// </summary>
        public string Time_Year {
            get {
                return ResourceManager.GetString("Time_Year");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à années.
        /// </summary>
        public string Time_Years {
            get {
                return ResourceManager.GetString("Time_Years");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Jamais.
        /// </summary>
        public string Time_Never {
            get {
                return ResourceManager.GetString("Time_Never");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à A propos.
        /// </summary>
        public string Main_Info_About {
            get {
                return ResourceManager.GetString("Main_Info_About");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoyer les informations du programmes par mail.
        /// </summary>
        public string Main_Info_EMail {
            get {
                return ResourceManager.GetString("Main_Info_EMail");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoyer les informations du programme dans votre Wall facebook.
        /// </summary>
        public string Main_Info_Facebook {
            get {
                return ResourceManager.GetString("Main_Info_Facebook");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ce logiciel a été généré par ....
        /// </summary>
        public string Main_Info_GeneratedBy {
            get {
                return ResourceManager.GetString("Main_Info_GeneratedBy");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aller sur le site.
        /// </summary>
        public string Main_Info_Site {
            get {
                return ResourceManager.GetString("Main_Info_Site");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoyer les informations du programmes par twitter.
        /// </summary>
        public string Main_Info_Twitter {
            get {
                return ResourceManager.GetString("Main_Info_Twitter");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dernière mise à jour.
        /// </summary>
        public string Main_LastRefresh {
            get {
                return ResourceManager.GetString("Main_LastRefresh");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} (Tout).
        /// </summary>
        public string Main_Menu_All {
            get {
                return ResourceManager.GetString("Main_Menu_All");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Favoris.
        /// </summary>
        public string Main_Menu_Favorites {
            get {
                return ResourceManager.GetString("Main_Menu_Favorites");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Non lus.
        /// </summary>
        public string Main_Menu_NotRead {
            get {
                return ResourceManager.GetString("Main_Menu_NotRead");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aucun flux.
        /// </summary>
        public string Main_Menu_NoTweet {
            get {
                return ResourceManager.GetString("Main_Menu_NoTweet");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Flux RSS.
        /// </summary>
        public string Main_Menu_Tweets {
            get {
                return ResourceManager.GetString("Main_Menu_Tweets");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ajouter aux favoris.
        /// </summary>
        public string PostDetail_AddToFavorites {
            get {
                return ResourceManager.GetString("PostDetail_AddToFavorites");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur lors de l&apos;enregistrement de l&apos;image....
        /// </summary>
        public string PostDetail_ImageNotSaved {
            get {
                return ResourceManager.GetString("PostDetail_ImageNotSaved");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Image enregistrée. Vous pouvez retrouvez l&apos;image dans vos dossiers d&apos;images..
        /// </summary>
        public string PostDetail_ImageSaved {
            get {
                return ResourceManager.GetString("PostDetail_ImageSaved");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Suivant.
        /// </summary>
        public string PostDetail_Next {
            get {
                return ResourceManager.GetString("PostDetail_Next");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Précédent.
        /// </summary>
        public string PostDetail_Previous {
            get {
                return ResourceManager.GetString("PostDetail_Previous");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Publié à {0}.
        /// </summary>
        public string PostDetail_PublishedAt {
            get {
                return ResourceManager.GetString("PostDetail_PublishedAt");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Publié par {0}.
        /// </summary>
        public string PostDetail_PublishedBy {
            get {
                return ResourceManager.GetString("PostDetail_PublishedBy");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer des favoris.
        /// </summary>
        public string PostDetail_RemoveFromFavorites {
            get {
                return ResourceManager.GetString("PostDetail_RemoveFromFavorites");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Enregistrer l&apos;image.
        /// </summary>
        public string PostDetail_SaveImage {
            get {
                return ResourceManager.GetString("PostDetail_SaveImage");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Partager.
        /// </summary>
        public string PostDetail_Share {
            get {
                return ResourceManager.GetString("PostDetail_Share");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voir l&apos;image.
        /// </summary>
        public string PostDetail_ViewImage {
            get {
                return ResourceManager.GetString("PostDetail_ViewImage");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Marquer comme lu.
        /// </summary>
        public string Posts_MarkAsRead {
            get {
                return ResourceManager.GetString("Posts_MarkAsRead");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Marquer comme non lu.
        /// </summary>
        public string Posts_MarkAsUnread {
            get {
                return ResourceManager.GetString("Posts_MarkAsUnread");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rafraichir.
        /// </summary>
        public string Posts_Refresh {
            get {
                return ResourceManager.GetString("Posts_Refresh");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à tous.
        /// </summary>
        public string Title_AllPosts {
            get {
                return ResourceManager.GetString("Title_AllPosts");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à catégories.
        /// </summary>
        public string Title_Categories {
            get {
                return ResourceManager.GetString("Title_Categories");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à informations.
        /// </summary>
        public string Title_Informations {
            get {
                return ResourceManager.GetString("Title_Informations");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à derniers articles.
        /// </summary>
        public string Title_LastItems {
            get {
                return ResourceManager.GetString("Title_LastItems");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à menu.
        /// </summary>
        public string Title_Menu {
            get {
                return ResourceManager.GetString("Title_Menu");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à publier.
        /// </summary>
        public string Title_Publish {
            get {
                return ResourceManager.GetString("Title_Publish");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à alertes.
        /// </summary>
        public string Title_Tweets {
            get {
                return ResourceManager.GetString("Title_Tweets");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} an....
        /// </summary>
        public string Ellapsed_Year {
            get {
                return ResourceManager.GetString("Ellapsed_Year");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a {0} ans....
        /// </summary>
        public string Ellapsed_Years {
            get {
                return ResourceManager.GetString("Ellapsed_Years");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de charger la vidéo en raison d&apos;une mauvaise connexion internet..
        /// </summary>
        public string Video_NoConnection {
            get {
                return ResourceManager.GetString("Video_NoConnection");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de charger la vidéo. Veuillez déconnecter votre Windows Phone de votre ordinateur puis les reconnecter, ou arrêtez le logiciel Zune sur votre ordinateur..
        /// </summary>
        public string Video_ZuneConnected {
            get {
                return ResourceManager.GetString("Video_ZuneConnected");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de lire cette vidéo..
        /// </summary>
        public string Video_MediaFailed {
            get {
                return ResourceManager.GetString("Video_MediaFailed");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de lire ce média..
        /// </summary>
        public string Video_ParsingFailed {
            get {
                return ResourceManager.GetString("Video_ParsingFailed");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pour ouvrir la vidéo, veuillez cliquer sur le bouton &quot;ouvrir la vidéo&quot; en haut de l&apos;application..
        /// </summary>
        public string BrowseTo {
            get {
                return ResourceManager.GetString("BrowseTo");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aucun commentaire. Pour ajouter un commentaire, veuillez cliquer sur le bouton &quot;ajouter un commentaire&quot; en haut de l&apos;application..
        /// </summary>
        public string Comment_NoComment {
            get {
                return ResourceManager.GetString("Comment_NoComment");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichier joint.
        /// </summary>
        public string PostDetail_Enclosure {
            get {
                return ResourceManager.GetString("PostDetail_Enclosure");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur.
        /// </summary>
        public string MsgBox_Error {
            get {
                return ResourceManager.GetString("MsgBox_Error");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Information.
        /// </summary>
        public string MsgBox_Information {
            get {
                return ResourceManager.GetString("MsgBox_Information");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à marquer tout comme lu.
        /// </summary>
        public string Posts_MarkAllAsRead {
            get {
                return ResourceManager.GetString("Posts_MarkAllAsRead");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Suivant.
        /// </summary>
        public string Next {
            get {
                return ResourceManager.GetString("Next");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Précédent.
        /// </summary>
        public string Previous {
            get {
                return ResourceManager.GetString("Previous");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Statistiques d&apos;image.
        /// </summary>
        public string PictoView_StatisticImage {
            get {
                return ResourceManager.GetString("PictoView_StatisticImage");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à il y a moins d&apos;une minute....
        /// </summary>
        public string Ellapsed_LessThanAMinute {
            get {
                return ResourceManager.GetString("Ellapsed_LessThanAMinute");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous devez vous connecter au réseau avant de charger les flux RSS..
        /// </summary>
        public string NotConnected {
            get {
                return ResourceManager.GetString("NotConnected");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à configuration.
        /// </summary>
        public string Title_Settings {
            get {
                return ResourceManager.GetString("Title_Settings");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un mois.
        /// </summary>
        public string Keep1Month {
            get {
                return ResourceManager.GetString("Keep1Month");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à 2 semaines.
        /// </summary>
        public string Keep2Weeks {
            get {
                return ResourceManager.GetString("Keep2Weeks");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à 3 jours.
        /// </summary>
        public string Keep3Days {
            get {
                return ResourceManager.GetString("Keep3Days");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à 7 jours.
        /// </summary>
        public string Keep7Days {
            get {
                return ResourceManager.GetString("Keep7Days");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à toujours.
        /// </summary>
        public string KeepAlways {
            get {
                return ResourceManager.GetString("KeepAlways");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à pas.
        /// </summary>
        public string KeepNone {
            get {
                return ResourceManager.GetString("KeepNone");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Effacer le cache.
        /// </summary>
        public string Settings_ClearCache {
            get {
                return ResourceManager.GetString("Settings_ClearCache");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à cela efface les articles enregistrés en cache pour ne pas dépasser la limite de stockage du téléphone..
        /// </summary>
        public string Settings_ClearCacheDescription {
            get {
                return ResourceManager.GetString("Settings_ClearCacheDescription");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Condervation des articles.
        /// </summary>
        public string Settings_DayToKeep {
            get {
                return ResourceManager.GetString("Settings_DayToKeep");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à actualisation en arrière plan lorsque le téléphone est verrouillé.
        /// </summary>
        public string Settings_RunUnderLockScreen {
            get {
                return ResourceManager.GetString("Settings_RunUnderLockScreen");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à permet de charger les flux RSS et de notifier des nouveaux articles lorsque le téléphone est verrouillé..
        /// </summary>
        public string Settings_RunUnderLockScreen_Description {
            get {
                return ResourceManager.GetString("Settings_RunUnderLockScreen_Description");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à enregistrer.
        /// </summary>
        public string Settings_Save {
            get {
                return ResourceManager.GetString("Settings_Save");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à cache.
        /// </summary>
        public string Settings_Cache {
            get {
                return ResourceManager.GetString("Settings_Cache");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aucune synchronisation.
        /// </summary>
        public string NeverSynchronized {
            get {
                return ResourceManager.GetString("NeverSynchronized");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Attention, cette opération ne peut être annulée..
        /// </summary>
        public string ClearCacheWarning {
            get {
                return ResourceManager.GetString("ClearCacheWarning");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Attention.
        /// </summary>
        public string MsgBox_Warning {
            get {
                return ResourceManager.GetString("MsgBox_Warning");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Flux RSS.
        /// </summary>
        public string Title_RssFeeds {
            get {
                return ResourceManager.GetString("Title_RssFeeds");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Intervalle de rafraîchissement.
        /// </summary>
        public string Settings_RefreshInterval {
            get {
                return ResourceManager.GetString("Settings_RefreshInterval");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aller à la date....
        /// </summary>
        public string Posts_GoToDate {
            get {
                return ResourceManager.GetString("Posts_GoToDate");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aller au premier non lu.
        /// </summary>
        public string Posts_GoToFirstUnread {
            get {
                return ResourceManager.GetString("Posts_GoToFirstUnread");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur lors du traitement du flux RSS..
        /// </summary>
        public string Error_ParsingFormat {
            get {
                return ResourceManager.GetString("Error_ParsingFormat");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le lien Rss indiqué est incorrect, ou, le site n&apos;est pas joignable actuellement..
        /// </summary>
        public string Error_WrongUrl {
            get {
                return ResourceManager.GetString("Error_WrongUrl");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à via.
        /// </summary>
        public string Post_Via {
            get {
                return ResourceManager.GetString("Post_Via");
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à aujourd&apos;hui.
        /// </summary>
        public string Today {
            get {
                return ResourceManager.GetString("Today");
            }
        }
        
        /// <summary>
        ///   Culture associée aux ressources ; sa modification notifie le changement
        ///   de toutes les chaînes.
        /// </summary>
        public global::System.Globalization.CultureInfo ResourceCulture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
                this.Refresh();
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        public void Refresh()
        {
            OnPropertyChanged("About_By");
            OnPropertyChanged("About_Title");
            OnPropertyChanged("About_With");
            OnPropertyChanged("Comment_AddComment");
            OnPropertyChanged("Comment_NeedToBeConnected");
            OnPropertyChanged("Detail_At");
            OnPropertyChanged("Detail_CommentView");
            OnPropertyChanged("Detail_HtmlView");
            OnPropertyChanged("Detail_MarkAsRead");
            OnPropertyChanged("Detail_MarkAsUnread");
            OnPropertyChanged("Detail_MobileView");
            OnPropertyChanged("DownloadingFeeds");
            OnPropertyChanged("Ellapsed_Day");
            OnPropertyChanged("Ellapsed_Days");
            OnPropertyChanged("Ellapsed_Hour");
            OnPropertyChanged("Ellapsed_Hours");
            OnPropertyChanged("Ellapsed_Minute");
            OnPropertyChanged("Ellapsed_Minutes");
            OnPropertyChanged("Ellapsed_Month");
            OnPropertyChanged("Ellapsed_Months");
            OnPropertyChanged("Ellapsed_Second");
            OnPropertyChanged("Ellapsed_Seconds");
            OnPropertyChanged("Ellapsed_Week");
            OnPropertyChanged("Ellapsed_Weeks");
            OnPropertyChanged("Time_Day");
            OnPropertyChanged("Time_Days");
            OnPropertyChanged("Time_Hour");
            OnPropertyChanged("Time_Hours");
            OnPropertyChanged("Time_Minute");
            OnPropertyChanged("Time_Minutes");
            OnPropertyChanged("Time_Month");
            OnPropertyChanged("Time_Months");
            OnPropertyChanged("Time_Second");
            OnPropertyChanged("Time_Seconds");
            OnPropertyChanged("Time_Week");
            OnPropertyChanged("Time_Weeks");
            OnPropertyChanged("Time_Year");
            OnPropertyChanged("Time_Years");
            OnPropertyChanged("Time_Never");
            OnPropertyChanged("Main_Info_About");
            OnPropertyChanged("Main_Info_EMail");
            OnPropertyChanged("Main_Info_Facebook");
            OnPropertyChanged("Main_Info_GeneratedBy");
            OnPropertyChanged("Main_Info_Site");
            OnPropertyChanged("Main_Info_Twitter");
            OnPropertyChanged("Main_LastRefresh");
            OnPropertyChanged("Main_Menu_All");
            OnPropertyChanged("Main_Menu_Favorites");
            OnPropertyChanged("Main_Menu_NotRead");
            OnPropertyChanged("Main_Menu_NoTweet");
            OnPropertyChanged("Main_Menu_Tweets");
            OnPropertyChanged("PostDetail_AddToFavorites");
            OnPropertyChanged("PostDetail_ImageNotSaved");
            OnPropertyChanged("PostDetail_ImageSaved");
            OnPropertyChanged("PostDetail_Next");
            OnPropertyChanged("PostDetail_Previous");
            OnPropertyChanged("PostDetail_PublishedAt");
            OnPropertyChanged("PostDetail_PublishedBy");
            OnPropertyChanged("PostDetail_RemoveFromFavorites");
            OnPropertyChanged("PostDetail_SaveImage");
            OnPropertyChanged("PostDetail_Share");
            OnPropertyChanged("PostDetail_ViewImage");
            OnPropertyChanged("Posts_MarkAsRead");
            OnPropertyChanged("Posts_MarkAsUnread");
            OnPropertyChanged("Posts_Refresh");
            OnPropertyChanged("Title_AllPosts");
            OnPropertyChanged("Title_Categories");
            OnPropertyChanged("Title_Informations");
            OnPropertyChanged("Title_LastItems");
            OnPropertyChanged("Title_Menu");
            OnPropertyChanged("Title_Publish");
            OnPropertyChanged("Title_Tweets");
            OnPropertyChanged("Ellapsed_Year");
            OnPropertyChanged("Ellapsed_Years");
            OnPropertyChanged("Video_NoConnection");
            OnPropertyChanged("Video_ZuneConnected");
            OnPropertyChanged("Video_MediaFailed");
            OnPropertyChanged("Video_ParsingFailed");
            OnPropertyChanged("BrowseTo");
            OnPropertyChanged("Comment_NoComment");
            OnPropertyChanged("PostDetail_Enclosure");
            OnPropertyChanged("MsgBox_Error");
            OnPropertyChanged("MsgBox_Information");
            OnPropertyChanged("Posts_MarkAllAsRead");
            OnPropertyChanged("Next");
            OnPropertyChanged("Previous");
            OnPropertyChanged("PictoView_StatisticImage");
            OnPropertyChanged("Ellapsed_LessThanAMinute");
            OnPropertyChanged("NotConnected");
            OnPropertyChanged("Title_Settings");
            OnPropertyChanged("Keep1Month");
            OnPropertyChanged("Keep2Weeks");
            OnPropertyChanged("Keep3Days");
            OnPropertyChanged("Keep7Days");
            OnPropertyChanged("KeepAlways");
            OnPropertyChanged("KeepNone");
            OnPropertyChanged("Settings_ClearCache");
            OnPropertyChanged("Settings_ClearCacheDescription");
            OnPropertyChanged("Settings_DayToKeep");
            OnPropertyChanged("Settings_RunUnderLockScreen");
            OnPropertyChanged("Settings_RunUnderLockScreen_Description");
            OnPropertyChanged("Settings_Save");
            OnPropertyChanged("Settings_Cache");
            OnPropertyChanged("NeverSynchronized");
            OnPropertyChanged("ClearCacheWarning");
            OnPropertyChanged("MsgBox_Warning");
            OnPropertyChanged("Title_RssFeeds");
            OnPropertyChanged("Settings_RefreshInterval");
            OnPropertyChanged("Posts_GoToDate");
            OnPropertyChanged("Posts_GoToFirstUnread");
            OnPropertyChanged("Error_ParsingFormat");
            OnPropertyChanged("Error_WrongUrl");
            OnPropertyChanged("Post_Via");
            OnPropertyChanged("Today");
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
