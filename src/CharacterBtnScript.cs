/*
 * Animates a UISprite button. Every 0.3 seconds it swaps between the normal and blink sprite names
 * while not held. UIEventListener press and drag events switch it to the pressed sprite and back,
 * and a release that follows a press plays the click sound.
 */
using UnityEngine;

public class CharacterBtnScript : MonoBehaviour
{
    UISprite sprite;
    public bool btnPressed = false;
    float elapsed;

    string blinkName = "btn_character_blink";
    string spriteName = "btn_character";
    string spritePressed = "btn_character_";

    void Awake()
    {
        sprite = GetComponent<UISprite>();
        // The normal name comes from the sprite as set up, replacing the field's default.
        spriteName = sprite.spriteName;
    }

    void OnEnable()
    {
        UIEventListener.Get(gameObject).onPress += OnBtnPress;
        UIEventListener.Get(gameObject).onDragOver += OnBtnDragOver;
        UIEventListener.Get(gameObject).onDragOut += OnBtnDragOut;
    }

    void OnDisable()
    {
        UIEventListener.Get(gameObject).onPress -= OnBtnPress;
        UIEventListener.Get(gameObject).onDragOver -= OnBtnDragOver;
        UIEventListener.Get(gameObject).onDragOut -= OnBtnDragOut;
    }

    void Start()
    {
        
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        if(elapsed > 0.3f)
        {
            ShiftSprite();
            elapsed = 0;
        }
    }

    void ShiftSprite()
    {
        if (btnPressed)
            return;

        // Only these two names alternate; any other current name, such as the pressed one, is left
        // alone.
        if(sprite.spriteName==blinkName)
        {
            sprite.spriteName = spriteName;
        }
        else if(sprite.spriteName==spriteName)
        {
            sprite.spriteName = blinkName;
        }
    }

    public void SetSpriteName(string value)
    {
        spriteName = value;
        sprite.spriteName = spriteName;
    }

    void OnBtnPress(GameObject btn, bool pressed)
    {
        if (pressed)
        {
            btnPressed = true;
            sprite.spriteName = spritePressed;
        }
        else
        {
            sprite.spriteName = spriteName;

            // Dragging out clears btnPressed first, so releasing outside the button plays no
            // click.
            if(btnPressed)
                ElretroEngine.i.soundPlayer.Click();

            btnPressed = false;
        }
    }

    void OnBtnDragOver(GameObject btn)
    {
        btnPressed = true;
        sprite.spriteName = spritePressed;
    }

    void OnBtnDragOut(GameObject btn)
    {
        btnPressed = false;
        sprite.spriteName = spriteName;
    }
}
