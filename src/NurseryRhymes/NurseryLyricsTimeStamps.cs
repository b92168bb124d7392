/*
 * Highlights sung lyrics in yellow, word by word, in step with an AudioSource. LoadTimeStamps
 * reads a per-song, per-language text asset into lists of sentence text and per-word times, then
 * picks the font. Update compares the audio time with the next word's time and calls
 * AnimateVertexColors, which recolors that word and advances wordIndex. When a sentence runs out
 * of words, NextSentence waits out the gap, shows the next sentence and applies any pending
 * language change. sentenceIndex and wordIndex are the cursor that all of these share.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

namespace NurseryRhymes{
    /// <summary>
    /// Serializable, so each language's clips, button sprites and language code can be set as a
    /// list entry in the inspector.
    /// </summary>
    [System.Serializable]
    public class NurseryLanguage
    {
        public List<AudioClip> lyrics = new List<AudioClip>();
        public Sprite buttonSprite;
        public Sprite buttonSpriteShadow;
        public string currentLanguage;
    }
}

/// <summary>
/// script that handles parsing .txt file timestamp text into arrays and changing the words to different colors based on the timestamps
/// </summary>
namespace NurseryRhymes
{
    public class NurseryLyricsTimeStamps : MonoBehaviour
    {
        #region Variables
        
        public NurseryRhymesManager nurseryRef;
        public AudioSource lyrics;
        public Material chineseMat;
        public Material normalMat;
        public TMP_FontAsset normalFont;
        public TMP_FontAsset pinYinFont;


        string currentSongName;
        /// <summary>
        /// One inner list per sentence, holding each word's time in seconds. Update compares these
        /// times with AudioSource.time.
        /// </summary>
        List<List<float>> lyricsLength = new List<List<float>>();
        /// <summary>
        /// Per sentence, the sum of that sentence's listed times.
        /// </summary>
        public List<float> lyricsTotalDuration = new List<float>();
        List<string> sentenceToWrite = new List<string>();
        public int numberOfLyrics = 0;
        public bool isChinese = false;
        public string currentLanguage;
        /// <summary>
        /// Read together with isChangingLanguage. NextSentence applies the switch only at a point
        /// where the timestamps start over.
        /// </summary>
        public string nextLanguage = string.Empty;
        bool hadSpace = false;
        bool isWordHighLighted = false;
        bool isAlphaZero = false;
        bool isSwitchingToNextSentence = false;
        /// <summary>
        /// Set when NextSentence hides the text at a page break. ResetAlpha clears it.
        /// </summary>
        public bool isAlreadyZeroAlpha = false;
        public bool isChangingLanguage = false;
        private TMP_Text m_TextComponent;
        private int currentWordIndex;
        public int wordIndex;
        public int sentenceIndex;
        public int chineseCharIndex;
        #endregion

        #region API
        void Start()
        {
            // LoadTimeStamps reads nurseryRef, so it has to run after this Start.
            nurseryRef = GameObject.Find("GameManager").GetComponent<NurseryRhymesManager>();
        }

        public void LoadTimeStamps(string subtitlesLanguage)
        {
            sentenceToWrite.Clear();
            lyricsLength.Clear();
            lyricsTotalDuration.Clear();

            // capturing the language and songname so we can dynamically create the lyrics TimeStamps according to the language
            currentSongName = nurseryRef.currentNurseryRhyme;
            currentLanguage = subtitlesLanguage;

            //when the app language is not Chinese, Chinese subtitles use the pinyin lyrics
            if(AccountManager.Instance.Language() != "zh")
            {
                if(currentLanguage == "zh")
                {
                    currentLanguage = "zhpy";
                }
            }

            // For song X and language en, the asset path is XAudio/XTimeStampsen. The pinyin
            // substitution above has already changed the code that goes into the path.
            var subtitlesTxt = Resources.Load(currentSongName + "Audio/" + currentSongName + "TimeStamps" + currentLanguage) as TextAsset;
            var contents = subtitlesTxt.text;

            // parses the txt file line by line
            var tContents = contents.Split('\n');

            // clears and adds the necessary data from each line to different lists to write lyrics in the lyrics panel and control the color of the lyrics
            int index = 0;
            foreach (var line in tContents)
            {
                // The first two lines are skipped. An empty final line, as after a trailing
                // newline, still becomes a sentence with no times.
                if (index > 1)
                {
                    float lyricTotalDuration = 0;
                    List<float> lyricTimes = new List<float>();

                    // Each line is text, a tab, then the per-word times. The last tab field is
                    // skipped, so lines must end with a trailing tab field. Times are written with
                    // a dot, whatever the device culture.
                    var strTime = line.Split('\t');
                    sentenceToWrite.Add(strTime[0]);
                    for(int i = 1; i < strTime.Length - 1; i++)
                    {
                        lyricTimes.Add(float.Parse(strTime[i], System.Globalization.CultureInfo.InvariantCulture));
                        lyricTotalDuration += float.Parse(strTime[i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    lyricsTotalDuration.Add(lyricTotalDuration);
                    lyricsLength.Add(lyricTimes);

                }
                index++;
            }

            m_TextComponent = GetComponent<TMP_Text>();
            Debug.Log(AccountManager.Instance.Language());
            Debug.Log(currentLanguage);
            // Pinyin gets its own font at size 100 and keeps that font's material. Every other
            // language uses the normal font at 85, with chineseMat for zh.
            m_TextComponent.font = currentLanguage == "zhpy" ? pinYinFont : normalFont;
            m_TextComponent.fontSize = currentLanguage == "zhpy" ? 100 : 85;
            if (currentLanguage != "zhpy")
            {
                m_TextComponent.fontMaterial = currentLanguage == "zh" ? chineseMat : normalMat;
            }
            wordIndex = 0;
            // sentenceIndex is not reset here, so a reload during a language change shows the
            // current sentence in the new language.
            UpdateText(sentenceIndex);
        }
         
        // evaluates when to change colors based on the timestamp data
        void Update()
        {
            if (sentenceIndex < lyricsLength.Count)
            {
                // After the last word is highlighted, wordIndex equals the word count, which
                // starts the hand-off. The flag stops a second coroutine while the first waits. A
                // sentence with no times passes neither test, so it stays on screen.
                if (wordIndex > 0 && wordIndex > lyricsLength[sentenceIndex].Count - 1 && !isSwitchingToNextSentence)
                {
                    isSwitchingToNextSentence = true;
                    StartCoroutine(NextSentence());
                }

                if (wordIndex < lyricsLength[sentenceIndex].Count)
                {
                    if (nurseryRef.GetLyricsPlaying)
                    {
                        // At most one word is highlighted per frame. With times 1.0, 1.5 and 2.0
                        // and the audio at 1.6, word 0 is lit on one frame and word 1 on the next.
                        // Word 2 waits until the audio passes 2.0.
                        for (int i = wordIndex; i < lyricsLength[sentenceIndex].Count; i++)
                        {
                            if (lyrics.time > lyricsLength[sentenceIndex][i])
                            {
                                wordIndex = i;
                                AnimateVertexColors();
                                break;
                            }
                        }
                    }
                }
            }
        }

        // methods that updates the sentence that is playing without switching the player
        public void UpdateText(int index)
        {
            sentenceIndex = index;
            m_TextComponent.text = sentenceToWrite[index];
            m_TextComponent.ForceMeshUpdate();
        }

        // changes back to the original color
        public void ResetAlpha()
        {
            isAlreadyZeroAlpha = false;
            m_TextComponent.alpha = 1;
            m_TextComponent.ForceMeshUpdate();
        }

        // allows us to add a delay before starting writing the next sentence time stamps for when we fix the components for the show in the middle pages between sentences
        IEnumerator NextSentence()
        {
            if (sentenceIndex + 1 < lyricsLength.Count)
            {

                //waits for the rest of the clip when the next sentence's timestamps start over
                if (lyricsLength[sentenceIndex + 1][0] < lyricsLength[sentenceIndex][wordIndex - 1])
                {
                    yield return new WaitForSeconds(lyrics.clip.length - lyricsLength[sentenceIndex][wordIndex - 1]);
					if (isChangingLanguage) {
						m_TextComponent.alpha = 0;
						currentLanguage = nextLanguage;
						// Reloads the lists for the new language and shows the current sentence in
						// it. The text stays hidden for 0.05 s while the swap happens.
						LoadTimeStamps (currentLanguage);
						isChangingLanguage = false;
						yield return Yielders.Get(0.05f);
						m_TextComponent.alpha = 1;
					}
                }
                else
                {
                    // Waits the gap between the two sentences: a next start of 5.0 after a last
                    // word at 4.2 gives 0.8 s.
                    yield return new WaitForSeconds(lyricsLength[sentenceIndex + 1][0] - lyricsLength[sentenceIndex][wordIndex - 1]);
                }
                wordIndex = 0;
                UpdateText(sentenceIndex + 1);
                // Lights the first word at once and leaves wordIndex at 1.
                AnimateVertexColors();
                isSwitchingToNextSentence = false;

                if (!nurseryRef.IsSpectatorMode)
                {
                    // At these sentence indices the text is hidden, except in spectator mode. It
                    // reappears when AnimateVertexColors next runs, when the audio passes the
                    // second word's time, and the highlighting then restarts from word 0.
                    if (sentenceIndex == 3 || sentenceIndex == 8 || sentenceIndex == 13 || sentenceIndex == 18 || sentenceIndex == 23 || sentenceIndex == 28)
                    {
                        if (!isAlreadyZeroAlpha)
                        {
                            m_TextComponent.alpha = 0;
                            isAlreadyZeroAlpha = true;
                        }
                    }
                }

            }else
            {
                yield return Yielders.Get(0.5f);
                // With no sentences left, the text object is switched off after half a second.
                m_TextComponent.gameObject.SetActive(false);
            }

        } 

        // control the color of each word
        public void AnimateVertexColors()
        {
            // Text that is hidden or nearly hidden is shown again, and the highlighting restarts
            // at the first word.
            if (m_TextComponent.alpha <= 0.1f)
            {
                ResetAlpha();
                wordIndex = 0;
            }

            TMP_TextInfo textInfo = m_TextComponent.textInfo;
            // wordIndex indexes TMP's detected words, so each sentence needs one timestamp for
            // each word TMP finds in it.
            TMP_WordInfo currentWord = textInfo.wordInfo[wordIndex];
            Color32 originalColors = m_TextComponent.color;           
            int totalWords = textInfo.wordCount;
            int characterCount = currentWord.characterCount;

            ChangeWordColor(textInfo,currentWord,Color.yellow);

            // The next Update scan starts from this index.
            wordIndex++;
            isWordHighLighted = false;
        }

        // make sure they are all yellow
        void ChangeWordColor(TMP_TextInfo textInfo, TMP_WordInfo wordInfo, Color32 color)
        {
            Color32[] newVertexColors;

            // Outside zh, a whole word is colored, one quad of four vertices per character.
            if (currentLanguage != "zh")
            {
                int characterCount = wordInfo.characterCount;

                for (int i = 0; i < characterCount; i++)
                {
                    int materialIndex = textInfo.characterInfo[wordInfo.firstCharacterIndex + i].materialReferenceIndex;
                    newVertexColors = textInfo.meshInfo[materialIndex].colors32;
                    int vertexIndex = textInfo.characterInfo[wordInfo.firstCharacterIndex + i].vertexIndex;

                    newVertexColors[vertexIndex] = color;
                    newVertexColors[vertexIndex + 1] = color;
                    newVertexColors[vertexIndex + 2] = color;
                    newVertexColors[vertexIndex + 3] = color;

                    m_TextComponent.UpdateVertexData();

                    if (i == characterCount - 1)
                    {
                        int lastChar = wordInfo.firstCharacterIndex + i;
                        // Also colors the one character right after the word when it is not a
                        // space, so a mark such as a comma joined to the word turns yellow with
                        // it.
                        if (textInfo.characterInfo[lastChar + 1].character != ' ')
                        {

                            int nextMaterialIndex = textInfo.characterInfo[lastChar + 1].materialReferenceIndex;
                            newVertexColors = textInfo.meshInfo[nextMaterialIndex].colors32;
                            int nextVertexIndex = textInfo.characterInfo[lastChar + 1].vertexIndex;

                            newVertexColors[nextVertexIndex] = color;
                            newVertexColors[nextVertexIndex + 1] = color;
                            newVertexColors[nextVertexIndex + 2] = color;
                            newVertexColors[nextVertexIndex + 3] = color;
                            m_TextComponent.UpdateVertexData();
                        }
                    }
                }
            }
            else
            {
                // In zh, wordIndex is used as a character index, so each timestamp lights a single
                // character.
                int materialIndex = textInfo.characterInfo[wordIndex].materialReferenceIndex;
                newVertexColors = textInfo.meshInfo[materialIndex].colors32;
                int vertexIndex = textInfo.characterInfo[wordIndex].vertexIndex;
                newVertexColors[vertexIndex] = color;
                newVertexColors[vertexIndex + 1] = color;
                newVertexColors[vertexIndex + 2] = color;
                newVertexColors[vertexIndex + 3] = color;

                m_TextComponent.UpdateVertexData();

            }
        }

        /// <summary>
        /// Empties the clip lists of every language entry except the one matching
        /// subtitlesLanguage. For example, with en, es and zh and "es" passed in, only es keeps its
        /// clips.
        /// </summary>
        public void ClearUnusedLyrics(string subtitlesLanguage)
        {
            for (int i = 0; i < nurseryRef.languagesList.Count; i++)
            {
                if (nurseryRef.languagesList[i].currentLanguage != subtitlesLanguage)
                {
                    nurseryRef.languagesList[i].lyrics.Clear();
                }
            }
        }
        #endregion
    }
}
