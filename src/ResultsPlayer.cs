using UnityEngine;
using UnityEngine.UI;
using System;

//Класс для вывода информации о игроке в UISurvivorsInfo
public class ResultsPlayer : MonoBehaviour
{
    //Объкты UI для вывода текстовой информации
    public Text rankText;            //Порядковый номер вывода пользователя
    public Text nameText;            //Имя игрока
    public Text daysText;            //Сколько лично он прожил (дней)
    public Text deathsText;          //Количество смертей
    public Text totalDaysText;       //Суммарное количество прожитых дней
    public Text skillsText;          //Количество скилфлешек

    public Image characterIcon;      //Иконка выбранного героя

    //Установка информации о конкретном игроке
    public void SetData(int _rank, Sprite _character, string _name, int _days, int _deaths, int _totalDays, int _skills)
    {
        //Заполняем необходимые поля для вывода информации на экран
        rankText.text = _rank.ToString() + ".";
        characterIcon.sprite = _character;
        nameText.text = _name;
        daysText.text = _days.ToString();
        deathsText.text = _deaths.ToString();
        totalDaysText.text = _totalDays.ToString();
        skillsText.text = _skills.ToString();
    }
}

//Класс, хранящий в себе информацию об игроке
[Serializable]
public class ResultsPlayerInfo
{
    public string character;        //Выбранный персонаж в игре    
    public string name;             //Имя игрока
    public int daysCount;           //Сколько дней прожил
    public int deathsCount;         //Сколько смертей
    public int totalDaysCount;      //Суммарное количество дней прожитых всеми участниками
    public int skillsCount;         //Количество скилфлешек
    public bool endReached;         //Сыграл ли тот или иной участник до конца (дожил до конца).
}
