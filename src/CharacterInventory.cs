/*
 * Runs a character-select carousel. SetCurrentCharacter instantiates one preview per character
 * into a container, spaced gap apart along a diagonal, and offsets the container so the chosen
 * index sits at the same point. The chosen preview is full size and the rest are scaled down.
 * Touches that begin in the middle band of the screen drag the container through StartSlide, Slide
 * and EndSlide, and SlideToTarget then tweens to the nearest slot and highlights it. Choosing
 * passes the character id to MapGen and closing passes -1; both return to game mode and destroy
 * the parent object.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterInventory : MonoBehaviour {

    GameObject characterSelected;
    int currentIndex;

    /// <summary>
    /// Shared across instances and read in Awake, so it must be assigned before this component
    /// wakes.
    /// </summary>
    public static GameObject UI;

    UISprite selectBtn;
    UISprite closeBtn;

    GameObject container;

    int LayerSelection = 8;
    int LayerSelected = 8;
    float gap = 10;
    int totalCharacters = 21;

    float downScale = 0.35f;

    List<GameObject> CharacterList = new List<GameObject>();

    LTDescr tween;

    void Awake()
    {
        container = transform.FindChild("Container").gameObject;
        scaleSelected = new Vector3(1f, 1f, 1f);
        scaleUnSelected = new Vector3(downScale, downScale, downScale);

        selectBtn = UI.transform.FindChild("btnCharacterSelect").GetComponent<UISprite>();
        closeBtn = UI.transform.FindChild("btnClose").GetComponent<UISprite>();
    }

    void OnEnable()
    {
        UIEventListener.Get(selectBtn.gameObject).onClick += OnChoose;
        UIEventListener.Get(closeBtn.gameObject).onClick += OnClose;
    }

    void OnDisable()
    {
        UIEventListener.Get(selectBtn.gameObject).onClick -= OnChoose;
        UIEventListener.Get(closeBtn.gameObject).onClick -= OnClose;
    }

    void Start()
    {
        SetCurrentCharacter(ElretroUserData.i.CurrentCharacter);
    }

    public void SetUI(GameObject inui)
    {
        // Passing the current UI returns early, so its handlers are not added again.
        if (inui == UI)
            return;

        UI = inui;
        selectBtn = UI.transform.FindChild("btnCharacterSelect").GetComponent<UISprite>();
        closeBtn = UI.transform.FindChild("btnClose").GetComponent<UISprite>();

        UIEventListener.Get(selectBtn.gameObject).onClick += OnChoose;
        UIEventListener.Get(closeBtn.gameObject).onClick += OnClose;
    }

    void OnChoose(GameObject btn)
    {
        ElretroEngine.i.soundPlayer.Click();
        ElretroEngine.i.MapGen.CharacterSelect(characterSelected.transform.GetComponent<PlayerScript>().characterId);

        UI.SetActive(false);
        ElretroEngine.i.CurrentSceneMode = SceneMode.Game;
        Destroy(transform.parent.gameObject);
    }

    void OnClose(GameObject btn)
    {
        ElretroEngine.i.MapGen.CharacterSelect(-1);
        gameObject.SetActive(false);
        UI.SetActive(false);
        ElretroEngine.i.CurrentSceneMode = SceneMode.Game;
        Destroy(transform.parent.gameObject);
    }

    /// <summary>
    /// Nudges the container by a random amount between -10 and 10 and schedules itself again after
    /// 2 seconds.
    /// </summary>
    void TriggerNext()
    {
        StartSlide();
        Slide(Random.Range(-10f, 10f));
        Invoke("TriggerNext", 2f);
    }

    /// <summary>
    /// The previous pick shrinks at once while the new one grows over 0.1 seconds; locked
    /// characters get a locked sprite and a disabled collider, so the select button cannot be
    /// clicked.
    /// </summary>
    void HandleCurrentCharacter(GameObject cha)
    {
        if (characterSelected != null)
        {
            characterSelected.transform.localScale = scaleUnSelected;
            ElretroUtil.RecursiveSetLayer(characterSelected, LayerSelection);
        }

        characterSelected = cha;
        LeanTween.scale(characterSelected, scaleSelected, 0.1f);
        ElretroUtil.RecursiveSetLayer(characterSelected, LayerSelected);

        UI.transform.FindChild("TxtCharacterName").GetComponent<UILabel>().text = characterSelected.transform.GetComponent<PlayerScript>().data.name;
        
        if (characterSelected.GetComponent<PlayerScript>().Owned)
        {
            selectBtn.spriteName = "btn_characterselect";
            selectBtn.GetComponent<BoxCollider>().enabled = true;
        }
        else
        {
            selectBtn.spriteName = "btn_character_locked";
            selectBtn.GetComponent<BoxCollider>().enabled = false;
        }
    }

    public void SetCurrentCharacter(int index)
    {
        ElretroEngine.i.CurrentSceneMode = SceneMode.CharacterSelect;

        if(GameConfig.isLoaded)
            totalCharacters = GameConfig.GetTotalCharacterCount();
        else
            totalCharacters = 21;

        currentIndex = index;

        // Previews are built only on the first call; later calls only refresh their data.
        if (CharacterList.Count == 0)
        {
            for (int i = 0; i < totalCharacters; i++)
            {
                GameObject obj= Instantiate(Resources.Load("characters/CHA_" + i) as GameObject);
                PlayerScript ps = obj.transform.GetComponent<PlayerScript>();
                ps.CameraFollow = false;
                ps.characterId = i;
                obj.transform.GetComponent<BoxCollider>().enabled = false;

                obj.transform.parent = container.transform;
                if (index == i)
                {
                    obj.transform.localScale = scaleSelected;
                    ElretroUtil.RecursiveSetLayer(obj, LayerSelected);
                }
                else
                {
                    obj.transform.localScale = scaleUnSelected;
                    ElretroUtil.RecursiveSetLayer(obj, LayerSelection);
                }
                
                // Each preview steps gap along +x and -z from the last, which the container offset
                // (-index*gap, 0, index*gap) undoes for the chosen index.
                obj.transform.position = new Vector3(i * gap, 0, 600 - (i * gap));
                CharacterList.Add(obj);
            }
        }

        for(int i=0;i<CharacterList.Count;i++)
        {
            GameObject obj = CharacterList[i];
            if(GameConfig.isLoaded)
                obj.transform.GetComponent<PlayerScript>().UpdateData();
        }

        // index must lie within the list, as it is used to index CharacterList directly.
        HandleCurrentCharacter(CharacterList[index]);
        container.transform.position = new Vector3(-index * gap, 0, index * gap);
        gameObject.SetActive(true);
    }

    Vector3 deltaM = Vector3.zero;
    Vector3 lastPos = Vector3.zero;
    void Update()
    {
        foreach (Touch touch in Input.touches)
        {
            if (touch.phase == TouchPhase.Began)
            {
                // Uses the mouse position's height as a fraction of the screen; a slide starts
                // only between 0.4 and 0.8, and any other start leaves Update for the remaining
                // touches this frame.
                float mousePos = Input.mousePosition.y / Screen.height;
                if (mousePos > 0.4f && mousePos < 0.8f)
                    StartSlide();
                else
                    return;
            }
            if (touch.phase == TouchPhase.Moved)
            {
                // With gap 10, a swipe across the full screen width to the left gives 55, about 86
                // after Slide's pi/2 factor.
                Slide((-touch.deltaPosition.x / Screen.width) * gap * 11/2);
            }
            if (touch.phase == TouchPhase.Ended)
            {
                // The release flick is weighted eight times the drag factor, 440 per screen width
                // with gap 10.
                EndSlide((-touch.deltaPosition.x / Screen.width) * gap * 11 * 4);
            }
        }
    }

    public void FixedSlide(int step)
    {
        LeanTween.cancel(container);

        if (characterSelected != null)
        {
            characterSelected.transform.localScale = scaleUnSelected;
            ElretroUtil.RecursiveSetLayer(characterSelected, LayerSelection);
        }

        // step is relative to currentIndex; SlideToTarget clamps the result.
        SlideToTarget(currentIndex + step);
    }

    private void SlideToTarget(int targetIndex)
    {
        if (targetIndex < 0)
            targetIndex = 0;

        if (targetIndex >= totalCharacters)
            targetIndex = totalCharacters - 1;

        // The container reaches z = targetIndex*gap, the inverse of EndSlide's rounding.
        tween = LeanTween.move(container, new Vector3(-targetIndex * gap, 0f, targetIndex * gap), 0.15f);
        tween.setOnComplete(onFinishedSlide);
        currentIndex = targetIndex;
        // Highlighting happens now, not when the 0.15-second tween completes.
        HandleCurrentCharacter(CharacterList[currentIndex]);
    }

    void onFinishedSlide()
    {
        LeanTween.cancel(container);
    }

    bool isMoving=false;
    public void StartSlide()
    {
        if (isMoving)
            return;

        isMoving = true;
        LeanTween.scale(characterSelected, scaleUnSelected, 0.05f);
        ElretroUtil.RecursiveSetLayer(characterSelected, LayerSelection);
        // Cleared so FixedSlide and HandleCurrentCharacter do not shrink it again; SlideToTarget
        // sets it back.
        characterSelected = null;
    }

    public void Slide(float delta)
    {
        if (!isMoving)
            return;
        
        float dropOffValue = (delta * Mathf.PI) / 2;
        
        float current = container.transform.position.z;
        float target = current + dropOffValue;

        // Overshoot past half a gap beyond the last slot snaps back to it, and the low end stops
        // at -gap/2; x always mirrors z.
        if(target> gap*(totalCharacters - 1) + (gap/2))
            target = gap*(totalCharacters - 1);
        if(target < -gap/2)
            target = -gap/2;

        container.transform.position = new Vector3(-target,0,target);
    }

    public void EndSlide(float flick)
    {
        isMoving = false;
        float dropOffValue = (flick * Mathf.PI) / 2;
        float current = container.transform.position.z;
        float target = current + dropOffValue;

        if(target> gap*totalCharacters)
            target = gap*(totalCharacters - 1);
        if(target < 0)
            target = 0;

        // Example with gap 10: z 34 and no flick gives 3.4, rounding to index 3; out-of-range
        // results are clamped again in SlideToTarget.
        int targetIndex = Mathf.RoundToInt(target/ gap);

        SlideToTarget(targetIndex);
    }

    Vector3 scaleSelected;
    Vector3 scaleUnSelected;
}
