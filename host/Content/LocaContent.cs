/*
 * Turns a fixed array of rows, each holding English, French, German and Spanish, into the
 * localisation table. Every call to CreateEntries builds a fresh dictionary keyed by the English
 * text, gives the rows consecutive IDs in array order, and copies the three translations into
 * their language fields while the remaining languages get empty strings. AvailableLanguages
 * returns a new list of the four languages that each row carries; it must stay in step with the
 * columns of Texts. Keys are matched exactly, so each English key, punctuation and escape
 * sequences included, must be written exactly as the caller looks it up.
 */
using System.Collections.Generic;

namespace Host
{
    /// <summary>
    /// The localisation table (LocalisationData.LocaEntries) as the game's localisation asset holds it: the key is the English source
    /// text that Loca.TEXT/Localize look up, each entry has the text per language. Only the texts that the start, the menus and the
    /// jobs show. Other helpers ask for their texts in /tmp/requests.txt.
    /// </summary>
    public static class LocaContent
    {
        // English key, French, German, Spanish
        private static readonly string[][] Texts =
        {
            // Main menu, pause menu and settings
            new[] { "Resume", "Reprendre", "Fortsetzen", "Continuar" },
            new[] { "Close the menu and resume the game", "Fermer le menu et reprendre la partie", "Menü schließen und weiterspielen", "Cerrar el menú y continuar la partida" },
            new[] { "Map", "Carte", "Karte", "Mapa" },
            new[] { "Take a look at your path", "Jetez un œil à votre chemin", "Wirf einen Blick auf deinen Weg", "Echa un vistazo a tu camino" },
            new[] { "Monsters", "Monstres", "Monster", "Monstruos" },
            new[] { "Get more information about the monsters on your team", "Plus d'informations sur les monstres de votre équipe", "Mehr über die Monster deines Teams", "Más información sobre los monstruos de tu equipo" },
            new[] { "Journal", "Journal", "Tagebuch", "Diario" },
            new[] { "Inventory", "Inventaire", "Inventar", "Inventario" },
            new[] { "Check all the items in your inventory", "Voir tous les objets de votre inventaire", "Alle Gegenstände im Inventar ansehen", "Revisa todos los objetos de tu inventario" },
            new[] { "Settings", "Paramètres", "Einstellungen", "Ajustes" },
            new[] { "Adjust the game's settings", "Régler les paramètres du jeu", "Die Einstellungen des Spiels anpassen", "Ajusta los ajustes del juego" },
            new[] { "Forfeit Run", "Abandonner l'expédition", "Lauf aufgeben", "Abandonar la partida" },
            new[] { "Forfeit", "Abandonner", "Aufgeben", "Abandonar" },
            new[] { "Are you sure you want to forfeit your run? This cannot be undone.", "Voulez-vous vraiment abandonner ? C'est irréversible.", "Willst du den Lauf wirklich aufgeben? Das kann nicht rückgängig gemacht werden.", "¿Seguro que quieres abandonar la partida? No se puede deshacer." },
            new[] { "Save & Quit", "Sauvegarder et quitter", "Speichern & Beenden", "Guardar y salir" },
            new[] { "Save the game and go back to the main menu", "Sauvegarder et revenir au menu principal", "Spiel speichern und zum Hauptmenü zurückkehren", "Guardar la partida y volver al menú principal" },
            new[] { "Current", "Actuel", "Aktuell", "Actual" },
            new[] { "Language", "Langue", "Sprache", "Idioma" },
            new[] { "No Boon Active", "Aucune faveur active", "Kein Segen aktiv", "Ninguna bendición activa" },
            new[] { "Confirm", "Confirmer", "Bestätigen", "Confirmar" },
            new[] { "Cancel", "Annuler", "Abbrechen", "Cancelar" },
            new[] { "Gameplay", "Jeu", "Spielablauf", "Jugabilidad" },
            new[] { "Input", "Commandes", "Steuerung", "Controles" },
            new[] { "Audio", "Audio", "Audio", "Audio" },
            new[] { "Video", "Vidéo", "Grafik", "Vídeo" },
            new[] { "Accessibility", "Accessibilité", "Barrierefreiheit", "Accesibilidad" },
            new[] { "Previous Page", "Page précédente", "Vorherige Seite", "Página anterior" },
            new[] { "Next Page", "Page suivante", "Nächste Seite", "Página siguiente" },
            new[] { "Skip Base Intro", "Passer l'intro de la base", "Basis-Intro überspringen", "Saltar la intro de la base" },
            new[] { "Disable Tutorial Pop-Ups", "Désactiver les bulles de tutoriel", "Tutorial-Hinweise deaktivieren", "Desactivar los avisos del tutorial" },
            new[] { "Allow Data Tracking", "Autoriser la collecte de données", "Datenerfassung erlauben", "Permitir el seguimiento de datos" },
            new[] { "Master Volume", "Volume général", "Gesamtlautstärke", "Volumen general" },
            new[] { "Music Volume", "Volume de la musique", "Musiklautstärke", "Volumen de la música" },
            new[] { "Sound Effects Volume", "Volume des effets sonores", "Lautstärke der Soundeffekte", "Volumen de los efectos" },
            new[] { "Sound in Background", "Son en arrière-plan", "Ton im Hintergrund", "Sonido en segundo plano" },
            new[] { "Headphones", "Casque", "Kopfhörer", "Auriculares" },
            new[] { "Windowed Mode", "Mode fenêtré", "Fenstermodus", "Modo ventana" },
            new[] { "Resolution", "Résolution", "Auflösung", "Resolución" },
            new[] { "Screen Shake", "Tremblement de l'écran", "Bildschirmwackeln", "Vibración de pantalla" },
            new[] { "Reduce Enemy Level", "Réduire le niveau des ennemis", "Gegnerstufe senken", "Reducir el nivel de los enemigos" },
            new[] { "Disable Reset Actions", "Désactiver les actions de réinitialisation", "Rücksetzaktionen deaktivieren", "Desactivar las acciones de reinicio" },
            new[] { "Reduce Corruption", "Réduire la corruption", "Verderbnis verringern", "Reducir la corrupción" },
            new[] { "Disable Corruption", "Désactiver la corruption", "Verderbnis deaktivieren", "Desactivar la corrupción" },
            new[] { "Colorblind Aether", "Éther pour daltoniens", "Farbenblinder Äther", "Éter para daltónicos" },
            new[] { "Revert Changes", "Annuler les modifications", "Änderungen verwerfen", "Revertir cambios" },

            // Areas
            new[] { "Pilgrim's Rest", "Repos du Pèlerin", "Pilgerrast", "Descanso del Peregrino" },
            new[] { "Pilgrims Rest", "Repos du Pèlerin", "Pilgerrast", "Descanso del Peregrino" },
            new[] { "Return to Pilgrim's Rest", "Retourner au Repos du Pèlerin", "Zurück zur Pilgerrast", "Volver al Descanso del Peregrino" },
            new[] { "Pilgrimage Path", "Chemin du Pèlerinage", "Pilgerpfad", "Senda del Peregrinaje" },
            new[] { "Rest Site", "Lieu de repos", "Rastplatz", "Lugar de descanso" },

            // Start of the game (starter selection)
            new[] { "First Monster", "Premier monstre", "Erstes Monster", "Primer monstruo" },
            new[] { "Select Your First Monster", "Choisissez votre premier monstre", "Wähle dein erstes Monster", "Elige tu primer monstruo" },
            new[] { "Monster Shrine", "Autel des monstres", "Monsterschrein", "Santuario de monstruos" },
            new[] { "Select {0}", "Choisir {0}", "{0} wählen", "Elegir {0}" },
            new[] { "Select {0} as Starter?", "Choisir {0} comme monstre de départ ?", "{0} als Startmonster wählen?", "¿Elegir a {0} como monstruo inicial?" },
            new[] { "Do you want to give {0} a Nickname?", "Voulez-vous donner un surnom à {0} ?", "Möchtest du {0} einen Spitznamen geben?", "¿Quieres darle un apodo a {0}?" },
            new[] { "New Nickname for {0}", "Nouveau surnom pour {0}", "Neuer Spitzname für {0}", "Nuevo apodo para {0}" },
            new[] { "Choose your Soulbonded monster. \\n(You can start with this monster in future runs.)", "Choisissez votre monstre lié. \\n(Vous pourrez commencer vos prochaines expéditions avec lui.)", "Wähle dein seelengebundenes Monster. \\n(Du kannst künftige Läufe mit diesem Monster beginnen.)", "Elige tu monstruo vinculado. \\n(Podrás empezar futuras partidas con él.)" },

            // Items and meta progression
            new[] { "Gold", "Or", "Gold", "Oro" },
            new[] { "Aether Crystals", "Cristaux d'éther", "Ätherkristalle", "Cristales de éter" },
            new[] { "Monster Soul", "Âme de monstre", "Monsterseele", "Alma de monstruo" },
            new[] { "Blank Memento", "Souvenir vierge", "Leeres Andenken", "Recuerdo en blanco" },
            new[] { "Equipment", "Équipement", "Ausrüstung", "Equipo" },
            new[] { "Artifact", "Artefact", "Artefakt", "Artefacto" },
            new[] { "Do you want to unlock {0}?", "Voulez-vous débloquer {0} ?", "Möchtest du {0} freischalten?", "¿Quieres desbloquear {0}?" },
            new[] { "Unlocked meta upgrade {0}", "Amélioration débloquée : {0}", "Meta-Verbesserung freigeschaltet: {0}", "Mejora desbloqueada: {0}" },
            new[] { "Page {0}/{1}", "Page {0}/{1}", "Seite {0}/{1}", "Página {0}/{1}" },
            new[] { "Witch's Wisdom", "Sagesse de la sorcière", "Weisheit der Hexe", "Sabiduría de la bruja" },
        };

        /// <summary>A new localisation table with the shipped entries.</summary>
        public static SerializableDictionary<string, LocalisationData.LocalisationDataEntry> CreateEntries()
        {
            // A new dictionary on each call, so changing the returned table leaves later calls
            // unaffected.
            SerializableDictionary<string, LocalisationData.LocalisationDataEntry> entries = new SerializableDictionary<string, LocalisationData.LocalisationDataEntry>();
            // IDs follow row order and start at 1: the first row, Resume, gets 1 and the next row
            // gets 2. Inserting a row in the middle shifts the ID of every row after it.
            int id = 1;
            // Each row must hold at least four strings; a shorter row throws
            // IndexOutOfRangeException when its missing column is read below.
            foreach (string[] text in Texts)
            {
                // Stored through the indexer under the English text, which also serves as
                // LocationKey, StringContent and the English column. The escape \\n in a key is a
                // backslash followed by n, not a newline, and is matched as those two characters.
                // Only French, German and Spanish get translations; the other six languages and
                // Speaker are filled with empty strings.
                entries[text[0]] = new LocalisationData.LocalisationDataEntry
                {
                    ID = id++,
                    StillExists = true,
                    LocationKey = text[0],
                    ScriptSource = "Host",
                    StringContent = text[0],
                    StringContentEnglish = text[0],
                    StringContentFrench = text[1],
                    StringContentGerman = text[2],
                    StringContentSpanish = text[3],
                    StringContentSimplifiedChinese = "",
                    StringContentJapanese = "",
                    StringContentRussian = "",
                    StringContentItalian = "",
                    StringContentPortuguese = "",
                    StringContentKorean = "",
                    Speaker = "",
                };
            }
            // Holds one entry for each distinct English key in Texts.
            return entries;
        }

        /// <summary>The languages that have translations in the table.</summary>
        public static List<ELanguage> AvailableLanguages => new List<ELanguage> { ELanguage.English, ELanguage.French, ELanguage.German, ELanguage.Spanish };
    }
}
