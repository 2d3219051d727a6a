/*
 * Holds interface text for nine languages, parsed once from a pipe-separated table when the class
 * is first used. Read turns each row into a key mapped to one text per language, in Languages
 * order. Get looks text up by key and language index, falling back to the key itself or to the
 * first language. Resolve goes the other way and maps any displayed text back to its key.
 */
using System;
using System.Collections.Generic;

namespace Dorberel.FourTeams
{
    // Text shown in the game is grouped by the game’s own language index.
    internal static class Translations
    {
        /// <summary>
        /// Column order of every row in Entries: parts[i+1] of a row belongs to Languages[i], and
        /// Read derives its column check from this length. This field must stay declared above
        /// Entries, because static fields initialize in text order and Read uses Languages.Length.
        /// </summary>
        internal static readonly string[] Languages =
        {
            "LANG_EN_US","LANG_FR","LANG_IT","LANG_DE","LANG_ES",
            "LANG_PT_BR","LANG_RU","LANG_CH","LANG_JA"
        };

        /// <summary>
        /// Each line reads key|text0|...|text8. Texts are kept exactly as written apart from a
        /// trailing carriage return, so the trailing space in the teamPrefix row survives. A text
        /// must not itself contain a pipe, because that would change the column count; some texts
        /// carry {0} and {1} placeholders.
        /// </summary>
        internal static readonly Dictionary<string,string[]> Entries = Read(@"
enable|Enable 4 teams|Activer 4 équipes|Attiva 4 squadre|4 Teams aktivieren|Activar 4 equipos|Ativar 4 equipes|Включить 4 команды|启用4支队伍|4チームを有効にする
disable|Return to 2 teams|Revenir à 2 équipes|Torna a 2 squadre|Zurück zu 2 Teams|Volver a 2 equipos|Voltar a 2 equipes|Вернуть 2 команды|恢复2支队伍|2チームに戻す
removeExtra|Clear purple and yellow units first|Retirez les unités violettes et jaunes|Rimuovi prima le unità viola e gialle|Zuerst violette und gelbe Einheiten entfernen|Retira las unidades moradas y amarillas|Remova as unidades roxas e amarelas|Сначала убери фиолетовых и жёлтых юнитов|请先清除紫色和黄色单位|先に紫と黄のユニットを消してください
failed|Could not enable teams; see LogOutput.log|Échec ; consultez LogOutput.log|Errore; consulta LogOutput.log|Fehler; siehe LogOutput.log|Error; consulta LogOutput.log|Erro; veja LogOutput.log|Ошибка включения. Проверь LogOutput.log|启用失败，请查看LogOutput.log|有効化に失敗。LogOutput.logを確認
red|Red|Rouge|Rossa|Rot|Rojo|Vermelha|Красная|红色|赤
blue|Blue|Bleue|Blu|Blau|Azul|Azul|Синяя|蓝色|青
green|Green|Verte|Verde|Grün|Verde|Verde|Зелёная|绿色|緑
yellow|Yellow|Jaune|Gialla|Gelb|Amarillo|Amarela|Жёлтая|黄色|黄
purple|Purple|Violette|Viola|Violett|Morado|Roxa|Фиолетовая|紫色|紫
orange|Orange|Orange|Arancione|Orange|Naranja|Laranja|Оранжевая|橙色|オレンジ
title|Team menu|Menu des équipes|Menu squadre|Teammenü|Menú de equipos|Menu de equipes|Меню команд|队伍菜单|チームメニュー
addTeam|Add team (choose color)|Ajouter une équipe (couleur)|Aggiungi squadra (colore)|Team hinzufügen (Farbe)|Añadir equipo (color)|Adicionar equipe (cor)|Добавить команду (выбрать цвет)|添加队伍（选择颜色）|チーム追加（色を選択）
close|Close|Fermer|Chiudi|Schließen|Cerrar|Fechar|Закрыть|关闭|閉じる
confirm|Confirm|Confirmer|Conferma|Bestätigen|Confirmar|Confirmar|Подтвердить|确认|決定
deleteTeam|Delete selected team|Supprimer l’équipe sélectionnée|Elimina squadra selezionata|Ausgewähltes Team löschen|Eliminar equipo seleccionado|Excluir equipe selecionada|Удалить выбранную команду|删除所选队伍|選択したチームを削除
teamPrefix|Team |Équipe |Squadra |Team |Equipo |Equipe |Команда |队伍 |チーム 
clear|Clear|Vider|Rimuovi|Leeren|Vaciar|Limpar|Очистить|清空|消去
unitsFormat|Units: {0} / Cost: {1}|Unités : {0} / Coût : {1}|Unità: {0} / Costo: {1}|Einheiten: {0} / Kosten: {1}|Unidades: {0} / Coste: {1}|Unidades: {0} / Custo: {1}|Юниты: {0} / Стоимость: {1}|单位：{0} / 总价：{1}|ユニット：{0} / コスト：{1}
winConditions|Win conditions|Conditions de victoire|Condizioni di vittoria|Siegbedingungen|Condiciones de victoria|Condições de vitória|Условия победы|胜利条件|勝利条件
addTime|Add: survive for a duration|Ajouter : survivre un temps donné|Aggiungi: sopravvivi per un periodo|Hinzufügen: Zeit überleben|Añadir: sobrevivir un tiempo|Adicionar: sobreviver por um tempo|Добавить: продержаться заданное время|添加：存活指定时间|追加：指定時間生き残る
addKill|Add: defeat a specific unit|Ajouter : vaincre une unité précise|Aggiungi: sconfiggi un’unità specifica|Hinzufügen: bestimmte Einheit besiegen|Añadir: derrotar una unidad|Adicionar: derrotar uma unidade|Добавить: победить выбранного юнита|添加：击败指定单位|追加：指定ユニットを倒す
delete|Delete|Supprimer|Elimina|Löschen|Eliminar|Excluir|Удалить|删除|削除
ffa|Free-for-all|Chacun pour soi|Tutti contro tutti|Jeder gegen jeden|Todos contra todos|Todos contra todos|Каждый за себя|混战模式|全員が敵
ffaOn|Free-for-all [ON]|Chacun pour soi [ACTIF]|Tutti contro tutti [ATTIVO]|Jeder gegen jeden [AN]|Todos contra todos [ACTIVO]|Todos contra todos [ATIVO]|Каждый за себя [ВКЛ]|混战模式 [开]|全員が敵 [オン]
clearAll|Clear all units|Retirer toutes les unités|Rimuovi tutte le unità|Alle Einheiten entfernen|Retirar todas las unidades|Remover todas as unidades|Убрать всех юнитов|清空所有单位|全ユニットを消去
opacity|Opacity: {0}%|Opacité : {0}%|Opacità: {0}%|Deckkraft: {0}%|Opacidad: {0}%|Opacidade: {0}%|Непрозрачность: {0}%|不透明度：{0}%|不透明度：{0}%
emission|Glow: {0}%|Lueur : {0}%|Luminosità: {0}%|Leuchten: {0}%|Brillo: {0}%|Brilho: {0}%|Свечение: {0}%|发光度：{0}%|発光：{0}%
smoothness|Smoothness: {0}%|Lissage : {0}%|Levigatezza: {0}%|Glätte: {0}%|Suavidad: {0}%|Suavidade: {0}%|Гладкость: {0}%|光滑度：{0}%|滑らかさ：{0}%
noConditions|No win conditions|Aucune condition de victoire|Nessuna condizione di vittoria|Keine Siegbedingungen|Sin condiciones de victoria|Sem condições de vitória|Нет условий победы|当前无胜利条件|勝利条件なし
notSelected|Not selected|Non sélectionnée|Non selezionata|Nicht ausgewählt|Sin seleccionar|Não selecionada|Не выбрано|未选择|未選択
empty|Empty|Vide|Vuoto|Leer|Vacío|Vazio|Пусто|空|空
surviveTitle|Survival time (seconds)|Durée de survie (secondes)|Tempo di sopravvivenza (secondi)|Überlebenszeit (Sekunden)|Tiempo de supervivencia (segundos)|Tempo de sobrevivência (segundos)|Время выживания (секунды)|存活时间（秒）|生存時間（秒）
pickUnit|Click an enemy unit (ESC to cancel)|Cliquez sur une unité ennemie (Échap pour annuler)|Clicca un’unità nemica (ESC per annullare)|Feindliche Einheit anklicken (ESC zum Abbrechen)|Haz clic en una unidad enemiga (ESC para cancelar)|Clique em uma unidade inimiga (ESC para cancelar)|Нажми на вражеского юнита (ESC — отмена)|点击选择敌方单位（ESC取消）|敵ユニットをクリック（ESCでキャンセル）
victory|{0} wins!|Victoire de l’équipe {0} !|La squadra {0} vince!|Team {0} gewinnt!|¡Gana el equipo {0}!|A equipe {0} venceu!|Победила {0} команда!|{0}队获胜！|{0}チームの勝利！
");

        private static Dictionary<string,string[]> Read(string source)
        {
            var result = new Dictionary<string,string[]>(StringComparer.Ordinal);
            var lines = source.Split('\n');
            foreach(var row in lines)
            {
                // Only '\r' is stripped, so CRLF line endings parse the same as LF, and the blank
                // lines at the start and end of the table become empty and are skipped.
                var line=row.Trim('\r');
                if(line.Length==0) continue;
                var parts=line.Split('|');
                // A row with a missing or extra column fails here. Because Read runs in the static
                // initializer, the exception surfaces as a TypeInitializationException on first
                // use of Translations, and the class stays unusable.
                if(parts.Length!=Languages.Length+1) throw new InvalidOperationException("Incomplete translation: "+parts[0]);
                var values=new string[Languages.Length];
                Array.Copy(parts,1,values,0,values.Length);
                // Add throws on a repeated key, so a duplicated row also fails initialization
                // instead of overwriting the earlier one.
                result.Add(parts[0],values);
            }
            return result;
        }

        /// <summary>
        /// An unknown key comes back unchanged, and an index outside 0..8 uses column 0: Get("red",
        /// 2) gives "Rossa", Get("red", 12) gives "Red", Get("nope", 1) gives "nope".
        /// </summary>
        internal static string Get(string key, int language)
        {
            string[] languages;
            if(!Entries.TryGetValue(key,out languages)) return key;
            return languages[language>=0&&language<Languages.Length?language:0];
        }

        /// <summary>
        /// Scans every text of every entry and returns the key of the first exact, case-sensitive
        /// match, so "Rouge" and "赤" both give red. A text found under several keys resolves to
        /// whichever comes first in enumeration. Unknown text or null yields false, with key set to
        /// null.
        /// </summary>
        internal static bool Resolve(string value, out string key)
        {
            foreach(var entry in Entries)
            foreach(var text in entry.Value)
                if(value==text)
                {
                    key=entry.Key;
                    return true;
                }
            key=null;
            return false;
        }
    }
}
