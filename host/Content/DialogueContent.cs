using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NodeType = DialogueNodeData.DialogueMultiplicatorType;
using Condition = DialogueNodeCondition.DialogueConditionType;

namespace Host
{
    /// <summary>
    /// The dialogue characters, their dialogue containers and the NPC prefabs that talk with them, as the game's assets hold them:
    /// an NPC is a GameObject with a trigger collider, a DialogueInteractable (its character, its dialogue or dialogue pool), a
    /// DialoguePicker for pools and the event manager of its kind. The node events are inspector-set UnityEvents calling the public
    /// methods of the NPC prefab's event manager (the methods act on DialogueEventManager.CurrentInteraction, the talking instance).
    /// Assets are built once per boot (the engine's Reset destroys them; they are rebuilt on the next use).
    /// </summary>
    public static class DialogueContent
    {
        public const int SiriuxID = 0, MerchantID = 1, CookID = 2, WitchID = 3, KnightID = 4, EnvoyID = 5, LurkerID = 6, PilgrimID = 8, SpringID = 9, PentagramID = 10, AltarID = 11;

        private static Content content;

        private class Content
        {
            public DialogueCharacter Siriux, Merchant, Cook, Witch, Knight, Envoy, Lurker, Pilgrim, Spring, Pentagram, Altar;
            public GameObject CookPrefab, WitchPrefab, KnightPrefab, EnvoyPrefab, LurkerPrefab, SpringPrefab, PentagramPrefab, PilgrimPrefab, AltarPrefab;
            public DialogueContainer PilgrimWelcome, PilgrimReturn, PilgrimChatter;
        }

        private static Content Assets
        {
            get
            {
                if (content == null || content.Siriux == null)
                {
                    content = new Content();
                    BuildCharacters(content);
                }
                return content;
            }
        }

        #region Characters

        /// <summary>All dialogue characters, for Prefabs.DialogueCharacters (NPC statistics, unlocks, the Lurker's dialogue pool).</summary>
        public static List<DialogueCharacter> Characters
        {
            get
            {
                Content c = Assets;
                return new List<DialogueCharacter> { c.Siriux, c.Merchant, c.Cook, c.Witch, c.Knight, c.Envoy, c.Lurker, c.Pilgrim, c.Spring, c.Pentagram, c.Altar };
            }
        }

        public static DialogueCharacter Siriux => Assets.Siriux;
        public static DialogueCharacter Pilgrim => Assets.Pilgrim;
        public static DialogueCharacter Lurker => Assets.Lurker;

        private static void BuildCharacters(Content c)
        {
            c.Siriux = Character(SiriuxID, "Siriux");
            c.Merchant = Character(MerchantID, "Merchant");
            c.Cook = Character(CookID, "Cook");
            c.Witch = Character(WitchID, "Witch");
            c.Knight = Character(KnightID, "Knight");
            c.Envoy = Character(EnvoyID, "Envoy");
            c.Lurker = Character(LurkerID, "Lurker", EDialogueCharacterType.Lurker);
            c.Pilgrim = Character(PilgrimID, "Old Pilgrim");
            c.Spring = Character(SpringID, "Cleansing Spring");
            c.Pentagram = Character(PentagramID, "Pentagram of Rebirth");
            c.Altar = Character(AltarID, "Altar of Boons");
        }

        private static DialogueCharacter Character(int id, string name, EDialogueCharacterType type = EDialogueCharacterType.Default)
        {
            DialogueCharacter character = ScriptableObject.CreateInstance<DialogueCharacter>();
            character.name = "Character_" + name.Replace(" ", "");
            Serialized.Set(character, "ID", id);
            Serialized.Set(character, "characterName", name);
            Serialized.Set(character, "characterType", type);
            Serialized.Set(character, "characterSprite", BlankSprite());
            Serialized.Set(character, "explorationSprite", BlankSprite());
            return character;
        }

        private static void SetPool(DialogueCharacter character, params DialogueContainer[] pool)
        {
            Serialized.Set(character, "dialoguePool", new List<DialogueContainer>(pool));
        }

        private static Sprite BlankSprite()
        {
            return Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
        }

        #endregion

        #region NPC objects

        /// <summary>
        /// An NPC object: trigger collider, DialogueInteractable, the event manager, a DialoguePicker when it talks from its pool.
        /// Created inactive-awake (inside a prefab scope or a scene setup), so the fields are set before Awake.
        /// </summary>
        private static T Npc<T>(GameObject go, DialogueCharacter character, DialogueContainer dialogue, InteractableType type, bool usePool = false)
            where T : DialogueEventManager
        {
            if (go.GetComponent<Collider2D>() == null)
            {
                CircleCollider2D trigger = go.AddComponent<CircleCollider2D>();
                trigger.isTrigger = true;
                trigger.radius = 24f;
            }

            T manager = go.AddComponent<T>();
            DialogueInteractable interactable = go.AddComponent<DialogueInteractable>();
            interactable.DialogueCharacter = character;
            interactable.Dialogue = dialogue;
            interactable.UseDialoguePool = usePool;
            interactable.InteractableType = type;
            interactable.InteractionType = type == InteractableType.NPC ? InteractionType.Talk : InteractionType.Interact;
            if (usePool)
                go.AddComponent<DialoguePicker>();
            return manager;
        }

        private static GameObject Prefab(string name)
        {
            return EngineHost.CreatePrefab(name);
        }

        /// <summary>A prop prefab that the PropGenerator places in a generated level (one tile, as an NPC stands).</summary>
        private static GameObject PropPrefab(string name)
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            ExploreProps.Placement(prefab, 1, 1);
            return prefab;
        }

        #endregion

        #region Pilgrim's Rest

        /// <summary>
        /// Places the NPCs of Pilgrim's Rest under the scene root (call from the scene setup): the Old Pilgrim, who talks from his
        /// dialogue pool (first meeting, return, chatter), and the meta upgrade NPCs: the Witch (upgrades for Aether crystals) and the
        /// Lurker (upgrades for Lurker teeth), whose option opens the meta upgrade menu. Positions are world positions.
        /// </summary>
        public static void PopulatePilgrimsRest(GameObject sceneRoot, Vector3 pilgrimPosition, Vector3 witchPosition, Vector3 lurkerPosition)
        {
            Place(PilgrimPrefab, sceneRoot, "NPC_OldPilgrim", pilgrimPosition);
            Place(CreateMetaUpgradeNpcPrefab(Assets.Witch, MetaContent.WitchPages, ECollectibleLoot.Aether, "Witch's Wisdom", 200,
                "Aether crystals bind the memories of the world. Shall I show you what they can buy?"), sceneRoot, "NPC_Witch", witchPosition);
            Place(CreateMetaUpgradeNpcPrefab(Assets.Lurker, MetaContent.LurkerPages, ECollectibleLoot.LurkerTeeth, "Lurker's Hoard", 201,
                "Teeth, teeth... bring me teeth and I share my secrets."), sceneRoot, "NPC_LurkerHoard", lurkerPosition);
        }

        /// <summary>
        /// The NPCs of Pilgrim's Rest at their default places: the Old Pilgrim and the Witch left and right beside the player's spawn
        /// (0,-64), so either can be talked to at once (a Move press towards one focuses it); the Lurker right of the path to the portal (0,64).
        /// </summary>
        public static void PopulatePilgrimsRest(GameObject sceneRoot)
        {
            PopulatePilgrimsRest(sceneRoot, new Vector3(-20f, -64f, 0f), new Vector3(20f, -64f, 0f), new Vector3(80f, 0f, 0f));
        }

        private static GameObject Place(GameObject prefab, GameObject sceneRoot, string name, Vector3 position)
        {
            GameObject npc = Object.Instantiate(prefab, position, Quaternion.identity, sceneRoot.transform);
            npc.name = name;
            return npc;
        }

        /// <summary>
        /// The tutorial's first dialogue: once the starter is bound, Siriux speaks to it (it starts by itself when the player is in
        /// its zone, and is not repeated); leaving it brings out the tutorial's monster groups.
        /// </summary>
        public static void TutorialFirstDialogue(GameObject go)
        {
            DialogueGraph first = new DialogueGraph("Tutorial_FirstDialogue", 300);
            DialogueNodeData bound = first.Node(Assets.Siriux, "Our souls are bound now. Monsters roam ahead: walk into them to fight, or sneak past.");
            DialogueNodeData onward = first.Node(Assets.Siriux, "The portal beyond them leads onto the Pilgrimage Path.");
            first.Start(bound).Chain(bound, onward);
            TutorialDialogueEventManager manager = Npc<TutorialDialogueEventManager>(go, Assets.Siriux, first.Container, InteractableType.MinorEvent);
            manager.GetComponent<DialogueInteractable>().StartAutomatically = true;
            DialogueGraph.OnClose(onward, manager.TriggerAfterIntroEvents);
            go.GetComponent<CircleCollider2D>().radius = 96f;
        }

        /// <summary>The Old Pilgrim: a talking NPC whose dialogue is picked from his pool by priority and requirements.</summary>
        public static GameObject PilgrimPrefab
        {
            get
            {
                Content c = Assets;
                if (c.PilgrimPrefab != null)
                    return c.PilgrimPrefab;

                DialogueCharacter p = c.Pilgrim, s = c.Siriux;

                DialogueGraph welcome = new DialogueGraph("Pilgrim_Welcome", 100, priority: 10);
                DialogueNodeData hello = welcome.Node(p, "Welcome to Pilgrim's Rest, Aethermancer. Few return from the roads below.");
                DialogueNodeData who = welcome.Node(s, "Who are you?");
                DialogueNodeData promise = welcome.Node(s, "I will return.");
                DialogueNodeData pilgrimAnswer = welcome.Node(p, "Just an old pilgrim who waits for the ones who come back.");
                DialogueNodeData doubt = welcome.Node(p, "They all say that. Go, and prove me wrong.");
                welcome.Start(hello).Link(hello, who, promise).Link(who, pilgrimAnswer).Link(promise, doubt);

                DialogueGraph back = new DialogueGraph("Pilgrim_Return", 101, priority: 8);
                DialogueNodeData returned = back.Node(p, "You came back. The road has marked you, but you stand.");
                DialogueNodeData reply = back.Node(s, "The road is long, but I am not done with it.");
                back.Start(returned).Chain(returned, reply).Requires(welcome.Container);

                DialogueGraph chatter = new DialogueGraph("Pilgrim_Chatter", 102, priority: 1, canBeRepeated: true);
                DialogueNodeData line = chatter.Node(p, "The bells ring at dusk for every pilgrim who did not return.");
                line.HasRandomizedDialogueText = true;
                line.RandomizedDialogueText = new List<string> { "Rest while you can. The aether does not.", "Have you fed your monsters today?" };
                chatter.Start(line);

                c.PilgrimWelcome = welcome.Container;
                c.PilgrimReturn = back.Container;
                c.PilgrimChatter = chatter.Container;
                SetPool(p, welcome.Container, back.Container, chatter.Container);

                c.PilgrimPrefab = Prefab("NPC_OldPilgrim");
                Npc<DialogueEventManager>(c.PilgrimPrefab, p, null, InteractableType.MinorEvent, usePool: true);
                return c.PilgrimPrefab;
            }
        }

        /// <summary>A meta upgrade NPC: its option opens the meta upgrade menu with the given pages (MetaUpgradeDialogueEventManager.OpenMetaUpgradeMenu).</summary>
        public static GameObject CreateMetaUpgradeNpcPrefab(DialogueCharacter character, List<MetaUpgradeDialogueEventManager.MetaUpgradePageData> pages,
            ECollectibleLoot currency, string title, int dialogueId, string greeting)
        {
            Content c = Assets;
            GameObject prefab = Prefab("NPC_MetaUpgrades_" + character.name);
            MetaUpgradeDialogueEventManager manager = Npc<MetaUpgradeDialogueEventManager>(prefab, character, null, InteractableType.MinorEvent);
            manager.MetaUpgradeTitle = title;
            manager.MetaUpgradeCurrency = currency;
            manager.UiSprite = BlankSprite();
            manager.AvailableUpgrades = pages;

            DialogueGraph g = new DialogueGraph("MetaUpgrades_" + character.name, dialogueId, canBeRepeated: true);
            DialogueNodeData offer = g.Node(character, greeting);
            DialogueNodeData show = DialogueGraph.OnOpen(g.Node(c.Siriux, "Show me the upgrades."), manager.OpenMetaUpgradeMenu);
            DialogueNodeData later = g.Node(c.Siriux, "Not now.");
            g.Start(offer).Link(offer, show, later);
            prefab.GetComponent<DialogueInteractable>().Dialogue = g.Container;
            return prefab;
        }

        #endregion

        #region Run NPCs

        /// <summary>
        /// Gives the merchant prefab its dialogue: its greeting offers to open the shop (MerchantDialogueEventManager.OpenShop →
        /// MerchantInteractable.StartMerchantInteraction). The MerchantInteractable itself shows no button: talking starts the shop.
        /// </summary>
        public static void AddMerchantDialogue(GameObject merchantPrefab)
        {
            Content c = Assets;
            MerchantDialogueEventManager manager = Npc<MerchantDialogueEventManager>(merchantPrefab, c.Merchant, null, InteractableType.MinorEvent);
            MerchantInteractable shop = merchantPrefab.GetComponent<MerchantInteractable>();
            if (shop != null)
                shop.ShowButton = false;

            DialogueGraph g = new DialogueGraph("Merchant_Greeting", 300, canBeRepeated: true);
            DialogueNodeData hello = g.Node(c.Merchant, "Welcome, Aethermancer! Gold for goods, goods for gold.");
            DialogueNodeData wares = DialogueGraph.OnOpen(g.Node(c.Siriux, "Show me your wares."), manager.OpenShop);
            DialogueNodeData later = g.Node(c.Siriux, "Maybe later.");
            g.Start(hello).Link(hello, wares, later);
            merchantPrefab.GetComponent<DialogueInteractable>().Dialogue = g.Container;
        }

        /// <summary>The Cook: experience for a chosen monster, a dish (worthiness) for a fire monster, or a refusal that cleanses corruption.</summary>
        public static GameObject CookPrefab
        {
            get
            {
                Content c = Assets;
                if (c.CookPrefab != null)
                    return c.CookPrefab;

                c.CookPrefab = PropPrefab("NPC_Cook");
                CookDialogueEventManager m = Npc<CookDialogueEventManager>(c.CookPrefab, c.Cook, null, InteractableType.NPC);
                m.T1RandomExpAmountMin = 20; m.T1RandomExpAmountMax = 40;
                m.T2RandomExpAmountMin = 40; m.T2RandomExpAmountMax = 80;
                m.T3RandomExpAmountMin = 80; m.T3RandomExpAmountMax = 120;
                Serialized.Set(m, "worthinessGainedValue", 20);

                DialogueGraph g = new DialogueGraph("Cook_Event", 400);
                DialogueNodeData offer = g.Node(c.Cook, "Hungry monsters, weary Aethermancer? A bowl of my stew gives {var_int_CalculatedRandomExpAmountResult} experience.", true);
                DialogueNodeData feed = g.Node(c.Siriux, "Feed one of my monsters.");
                DialogueNodeData spicy = DialogueGraph.Condition(g.Node(c.Siriux, "Let {PlayerMonster_Fire} taste your spices."), Condition.FireMonster);
                DialogueNodeData refuse = DialogueGraph.OnOpen(g.Node(c.Siriux, "No, thank you."), m.RefuseEvent);
                DialogueNodeData who = g.Node(c.Cook, "Who gets the stew?", true);
                DialogueNodeData monster = DialogueGraph.OnOpen(g.Multiplicator(c.Siriux, "{option}", NodeType.PlayerMonster, 3, EElement.Wild), m.GrantRandomEXP);
                DialogueNodeData spiceAnswer = g.Node(c.Cook, "Ha! Fire-blooded ones always ask for more. I fed {int_2_5} of them today.", true);
                DialogueNodeData fireMonster = DialogueGraph.OnOpen(g.Multiplicator(c.Siriux, "{option}", NodeType.PlayerMonster, 3, EElement.Fire), m.GrantWorthiness);
                g.Start(offer).Link(offer, feed, spicy, refuse).Link(feed, who).Link(who, monster).Link(spicy, spiceAnswer).Link(spiceAnswer, fireMonster);
                c.CookPrefab.GetComponent<DialogueInteractable>().Dialogue = g.Container;
                m.AfterEventDialogue = AfterEvent("Cook_After", 401, c.Cook, "The pot is empty. Safe travels!", "I cooked for {int_12_48} travellers today.");
                return c.CookPrefab;
            }
        }

        /// <summary>The Witch: experience for a random monster, or a blank memento (item).</summary>
        public static GameObject WitchPrefab
        {
            get
            {
                Content c = Assets;
                if (c.WitchPrefab != null)
                    return c.WitchPrefab;

                c.WitchPrefab = PropPrefab("NPC_Witch");
                WitchDialogueEventManager m = Npc<WitchDialogueEventManager>(c.WitchPrefab, c.Witch, null, InteractableType.NPC);
                m.T1RefuseExpAmount = 30; m.T2RefuseExpAmount = 60; m.T3RefuseExpAmount = 90;

                DialogueGraph g = new DialogueGraph("Witch_Event", 500);
                DialogueNodeData offer = g.Node(c.Witch, "Souls whisper to me, Aethermancer. Let me lend your monsters {var_int_CalculatedRefuseExpAmount} experience, or take a blank memento.", true);
                DialogueNodeData exp = DialogueGraph.OnOpen(g.Node(c.Siriux, "The experience, please."), m.RefuseEvent);
                DialogueNodeData memento = DialogueGraph.OnOpen(g.Node(c.Siriux, "Give me the blank memento."), m.GrantBlankMemento);
                g.Start(offer).Link(offer, exp, memento);
                c.WitchPrefab.GetComponent<DialogueInteractable>().Dialogue = g.Container;
                m.AfterEventDialogue = AfterEvent("Witch_After", 501, c.Witch, "The whispers are quiet now.", "Still, {int_12_48} souls wait for you.");
                return c.WitchPrefab;
            }
        }

        /// <summary>The Knight: a new piece of equipment, or gold for the road.</summary>
        public static GameObject KnightPrefab
        {
            get
            {
                Content c = Assets;
                if (c.KnightPrefab != null)
                    return c.KnightPrefab;

                c.KnightPrefab = PropPrefab("NPC_Knight");
                KnightDialogueEventManager m = Npc<KnightDialogueEventManager>(c.KnightPrefab, c.Knight, null, InteractableType.NPC);
                m.T1RefuseGoldAmount = 25; m.T2RefuseGoldAmount = 50; m.T3RefuseGoldAmount = 75;

                DialogueGraph g = new DialogueGraph("Knight_Event", 600);
                DialogueNodeData offer = g.Node(c.Knight, "Halt, Aethermancer. Take a piece of my armoury, or {var_int_CalculatedRefuseGoldAmount} gold for the road.", true);
                DialogueNodeData armoury = g.Node(c.Siriux, "Show me your armoury.");
                DialogueNodeData gold = DialogueGraph.OnOpen(g.Node(c.Siriux, "I'll take the gold."), m.RefuseEvent);
                DialogueNodeData pick = g.Node(c.Knight, "Choose wisely.", true);
                DialogueNodeData equipment = DialogueGraph.OnOpen(g.Multiplicator(c.Siriux, "{option}", NodeType.EquipmentAny, 3), m.GainNewEquipment);
                g.Start(offer).Link(offer, armoury, gold).Link(armoury, pick).Link(pick, equipment);
                c.KnightPrefab.GetComponent<DialogueInteractable>().Dialogue = g.Container;
                m.AfterEventDialogue = AfterEvent("Knight_After", 601, c.Knight, "May your blade stay sharp.", "I have seen {int_12_48} Aethermancers pass.");
                return c.KnightPrefab;
            }
        }

        /// <summary>The Envoy: an artifact (consumable) of three, or gold.</summary>
        public static GameObject EnvoyPrefab
        {
            get
            {
                Content c = Assets;
                if (c.EnvoyPrefab != null)
                    return c.EnvoyPrefab;

                c.EnvoyPrefab = PropPrefab("NPC_Envoy");
                EnvoyDialogueEventManager m = Npc<EnvoyDialogueEventManager>(c.EnvoyPrefab, c.Envoy, null, InteractableType.NPC);
                m.T1RefuseGoldAmount = 25; m.T2RefuseGoldAmount = 50; m.T3RefuseGoldAmount = 75;

                DialogueGraph g = new DialogueGraph("Envoy_Event", 700);
                DialogueNodeData offer = g.Node(c.Envoy, "Artifacts from distant lands! Take one, or {var_int_CalculatedRefuseGoldAmount} gold.", true);
                DialogueNodeData artifacts = g.Node(c.Siriux, "Show me your artifacts.");
                DialogueNodeData gold = DialogueGraph.OnOpen(g.Node(c.Siriux, "The gold, please."), m.RefuseEvent);
                DialogueNodeData pick = g.Node(c.Envoy, "Which one speaks to you?", true);
                DialogueNodeData artifact = DialogueGraph.OnOpen(g.Multiplicator(c.Siriux, "{option}", NodeType.Consumables, 3), m.GainExtraArtifact);
                g.Start(offer).Link(offer, artifacts, gold).Link(artifacts, pick).Link(pick, artifact);
                c.EnvoyPrefab.GetComponent<DialogueInteractable>().Dialogue = g.Container;
                m.AfterEventDialogue = AfterEvent("Envoy_After", 701, c.Envoy, "The roads call me elsewhere.", "The next town is {int_12_48} leagues away.");
                return c.EnvoyPrefab;
            }
        }

        /// <summary>The run's Lurker (question NPC) dropping Lurker teeth (ItemContent.LurkerToothLoot).</summary>
        public static GameObject LurkerPrefab
        {
            get
            {
                Content c = Assets;
                if (c.LurkerPrefab == null)
                    c.LurkerPrefab = CreateLurkerPrefab(ItemContent.LurkerToothLoot);
                return c.LurkerPrefab;
            }
        }

        /// <summary>
        /// The Lurker: asks a question from its pool (the unanswered one first); a right answer drops Lurker teeth
        /// (the ItemDropper drops <paramref name="tooth"/> when given).
        /// </summary>
        public static GameObject CreateLurkerPrefab(CollectibleLoot tooth = null)
        {
            Content c = Assets;
            GameObject prefab = PropPrefab("NPC_Lurker");
            GameObject reward = GameScenes.Child(prefab, "Reward");
            reward.SetActive(false);
            LurkerDialogueEventManager m = Npc<LurkerDialogueEventManager>(prefab, c.Lurker, null, InteractableType.NPC, usePool: true);
            m.RewardObject = reward;
            m.ItemDropper = prefab.AddComponent<ItemDropper>();
            m.ItemDropper.ItemToDrop = tooth;
            Serialized.Set(m, "RewardAmountMin", 2);
            Serialized.Set(m, "RewardAmountMax", 4);

            DialogueContainer q1 = LurkerQuestion(c, m, "Lurker_Question_Fire", 800, "What grows stronger the more it is fed, yet dies when it drinks?", "Fire.", "A monster.");
            DialogueContainer q2 = LurkerQuestion(c, m, "Lurker_Question_Echo", 801, "What answers every call but never speaks first?", "An echo.", "A servant.");
            SetPool(c.Lurker, q1, q2);
            m.AfterEventDialogue = AfterEvent("Lurker_After", 802, c.Lurker, "Leave me to my riddles.");
            return prefab;
        }

        private static DialogueContainer LurkerQuestion(Content c, LurkerDialogueEventManager m, string name, int id, string question, string right, string wrong)
        {
            DialogueGraph g = new DialogueGraph(name, id);
            Serialized.Set(g.Container, "markReadAfterQuestionPassed", true);
            DialogueNodeData ask = g.Node(c.Lurker, "Riddle me this: " + question, true);
            DialogueNodeData correct = g.Node(c.Siriux, right);
            DialogueNodeData incorrect = g.Node(c.Siriux, wrong);
            // The answer is recorded when the Lurker's last line is left (it ends the event and switches to the after-event dialogue).
            DialogueNodeData praise = DialogueGraph.OnOpen(g.Node(c.Lurker, "Correct... take my teeth, clever one."), m.GrantLurkerTeeth);
            DialogueGraph.OnClose(praise, () => m.SetLurkerQuestionPassed(true));
            DialogueNodeData scorn = DialogueGraph.OnClose(g.Node(c.Lurker, "Wrong. Come back with a better answer."), () => m.SetLurkerQuestionPassed(false));
            g.Start(ask).Link(ask, correct, incorrect).Link(correct, praise).Link(incorrect, scorn);
            return g.Container;
        }

        /// <summary>Small event: a spring whose water cleanses the team's corruption (heals).</summary>
        public static GameObject SpringPrefab
        {
            get
            {
                Content c = Assets;
                if (c.SpringPrefab != null)
                    return c.SpringPrefab;

                c.SpringPrefab = PropPrefab("SmallEvent_CleansingSpring");
                SmallEventDialogueEventManager m = Npc<SmallEventDialogueEventManager>(c.SpringPrefab, c.Spring, null, InteractableType.SmallEvent);
                m.SmallEventID = 20;
                m.Name = "Cleansing Spring";

                DialogueGraph g = new DialogueGraph("Spring_Event", 900, canBeRepeated: true);
                DialogueNodeData look = g.Node(c.Spring, "The spring's water glows softly. Drinking from it cleanses corruption.", true);
                DialogueNodeData drink = DialogueGraph.OnOpen(g.Node(c.Siriux, "Let the monsters drink."), () => m.Cleanse("0,10"));
                DialogueNodeData leave = g.Node(c.Siriux, "Leave.");
                g.Start(look).Link(look, drink, leave);
                c.SpringPrefab.GetComponent<DialogueInteractable>().Dialogue = g.Container;
                m.AfterEventDialogue = AfterEvent("Spring_After", 901, c.Spring, "The spring has run dry.");
                return c.SpringPrefab;
            }
        }

        /// <summary>Small event: a pentagram that rebirths a chosen monster for gold.</summary>
        public static GameObject PentagramPrefab
        {
            get
            {
                Content c = Assets;
                if (c.PentagramPrefab != null)
                    return c.PentagramPrefab;

                c.PentagramPrefab = PropPrefab("SmallEvent_Pentagram");
                SmallEventDialogueEventManager m = Npc<SmallEventDialogueEventManager>(c.PentagramPrefab, c.Pentagram, null, InteractableType.SmallEvent);
                m.SmallEventID = 21;
                m.Name = "Pentagram of Rebirth";
                m.FullRebirthCost = 10;
                m.IncompleteRebirthCost = 0;
                m.IncompleteRebirthMinusXP = 10;

                DialogueGraph g = new DialogueGraph("Pentagram_Event", 1000);
                DialogueNodeData look = g.Node(c.Pentagram, "A pentagram pulses with aether. For {var_int_FullRebirthCost} gold it rebirths a monster, keeping its experience.", true);
                DialogueNodeData rebirth = DialogueGraph.Condition(g.Node(c.Siriux, "Rebirth a monster."), Condition.Gold, 10);
                DialogueNodeData leave = g.Node(c.Siriux, "Leave.");
                DialogueNodeData which = g.Node(c.Pentagram, "Which monster steps into the circle?", true);
                DialogueNodeData monster = DialogueGraph.OnOpen(g.Multiplicator(c.Siriux, "{option}", NodeType.PlayerMonster, 3, EElement.Wild), m.StartFullRebirth);
                g.Start(look).Link(look, rebirth, leave).Link(rebirth, which).Link(which, monster);
                c.PentagramPrefab.GetComponent<DialogueInteractable>().Dialogue = g.Container;
                m.AfterEventDialogue = AfterEvent("Pentagram_After", 1001, c.Pentagram, "The pentagram is dark.");
                return c.PentagramPrefab;
            }
        }

        /// <summary>
        /// Small event: an altar that grants a boon of one of the team's monster types for a monster soul
        /// (MonsterTypeBoons: one gold boon per monster type of the combat content).
        /// </summary>
        public static GameObject BoonAltarPrefab
        {
            get
            {
                Content c = Assets;
                if (c.AltarPrefab != null)
                    return c.AltarPrefab;

                c.AltarPrefab = PropPrefab("SmallEvent_BoonAltar");
                SmallEventDialogueEventManager m = Npc<SmallEventDialogueEventManager>(c.AltarPrefab, c.Altar, null, InteractableType.SmallEvent);
                m.SmallEventID = 22;
                m.Name = "Altar of Boons";
                m.MonsterTypeBoons = CombatContent.Content.Types.Select(BoonPrefab).ToList();

                DialogueGraph g = new DialogueGraph("BoonAltar_Event", 1100);
                DialogueNodeData look = g.Node(c.Altar, "The altar hums with the voices of your monsters. A soul offered here becomes a boon for the run.", true);
                DialogueNodeData offer = DialogueGraph.Condition(g.Node(c.Siriux, "Offer a monster soul."), Condition.SoulCount, 1);
                DialogueNodeData leave = g.Node(c.Siriux, "Leave.");
                DialogueNodeData which = g.Node(c.Altar, "Which blessing do you ask for?", true);
                // the inspector list of the option: the boon, then the end of the event
                DialogueNodeData boon = DialogueGraph.OnOpen(g.Multiplicator(c.Siriux, "{option}", NodeType.MonsterTypeBoon, 3), m.ActivateMonsterTypeBoon);
                DialogueGraph.OnOpen(boon, m.EndEvent);
                g.Start(look).Link(look, offer, leave).Link(offer, which).Link(which, boon);
                c.AltarPrefab.GetComponent<DialogueInteractable>().Dialogue = g.Container;
                m.AfterEventDialogue = AfterEvent("BoonAltar_After", 1101, c.Altar, "The altar is silent.");
                return c.AltarPrefab;
            }
        }

        /// <summary>The altar's boons (IDs 4950 + monster type), for the WorldData's referenceables so a saved run finds them again.</summary>
        public static List<GameObject> AltarBoons => BoonAltarPrefab.GetComponent<SmallEventDialogueEventManager>().MonsterTypeBoons;

        /// <summary>A boon for the monsters of one type: more gold from each chest for the rest of the run.</summary>
        private static GameObject BoonPrefab(MonsterType type)
        {
            GameObject prefab = Prefab("Boon_" + type.Type);
            Boon boon = prefab.AddComponent<Boon>();
            boon.ID = 4950 + (int)type.Type;
            boon.Name = "Blessing of " + type.Type;
            boon.Description = "Gain {0} additional gold from each chest.";
            boon.Tier = 1;
            boon.Effect = Boon.BoonEffect.Gold;
            boon.MonsterType = type;
            Serialized.Set(boon, "gainedValue", 5);
            return prefab;
        }

        /// <summary>What an NPC says once its event is over: its lines in a row (a random insert like {int_12_48} works on the lines after the first).</summary>
        private static DialogueContainer AfterEvent(string name, int id, DialogueCharacter character, params string[] lines)
        {
            DialogueGraph g = new DialogueGraph(name, id, canBeRepeated: true);
            DialogueNodeData[] nodes = lines.Select(line => g.Node(character, line)).ToArray();
            g.Start(nodes[0]).Chain(nodes);
            return g.Container;
        }

        #endregion
    }
}
