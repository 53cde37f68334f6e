/*
 * Turns an XML string of measurements into one HTML page. makeHTML parses the string, MoveToNode
 * picks the element named by the constructor argument, and XMLGrapthData.popData copies that
 * subtree into a tree of name/value maps. makeGrath then finds the poAllMeasurements entry in that
 * tree. For each child it appends a colored flip tile (type Last) or a canvas line chart (type
 * Graph), after a fixed head that holds the CSS, the tile animation script and the chart drawing
 * function. parentNode and GrathData are instance fields rewritten on every makeHTML call, and
 * text from the XML passes through HtmlText or JsText before it reaches markup or script.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using LandeTec.Ui.Dynamic;

namespace LandeTec.GarneLorMods
{
    class VC_graths
    {
        /// <summary>
        /// Set by makeHTML to the document root, then replaced by MoveToNode with a matching
        /// element; if nothing matches, the root stays.
        /// </summary>
        private XmlNode parentNode = null;
        private Dictionary<string, string> Config = new Dictionary<string, string>();

        /// <summary>
        /// Rebuilt from parentNode on each makeHTML call; a fresh instance replaces the previous
        /// one before popData fills it.
        /// </summary>
        private XMLGrapthData GrathData = new XMLGrapthData();
        /// <summary>
        /// Compared with XmlNode.Name by plain string equality in MoveToNode.
        /// </summary>
        private string NodeName = "";
        public VC_graths(String NodeName)
        {
            this.NodeName = NodeName;
        }

        /// <summary>
        /// Returns a bare HTML skeleton when xml is null or shorter than two characters, or when
        /// parsing or page building throws. The exception is logged and swallowed, so callers get
        /// the blank page instead of an error.
        /// </summary>
        public string makeHTML(string xml)
        {
            string HTML = "<HTML><BODY></BODY></HTML>";

            if (xml != null && xml.Length > 1)
            {
                // Cleared first, so a failed parse does not leave a node from an earlier call in
                // the field.
                parentNode = null;
                try
                {
                    XmlDocument xmlDoc = new XmlDocument(); //* create an xml document object.
                    // A null resolver keeps the parser from fetching external DTDs or entities
                    // while loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(new StringReader(xml)); //* load the XML document from the string.

                    //*Start from the root element and look for the configured node.
                    parentNode = xmlDoc.DocumentElement;
                    // MoveToNode writes its result to the parentNode field, not to its argument,
                    // so the following lines read the search result.
                    MoveToNode(parentNode);

                    GrathData = new XMLGrapthData();
                    // popData absorbs its own exceptions, so a malformed branch yields a partly
                    // filled tree rather than an error.
                    GrathData.popData(parentNode);

                    HTML = makeGrath(GrathData);
                }
                catch (Exception e)
                {
                    Utilities.Log("Exception generating HTML " + e);
                }
            }

            return HTML;
        }

        /// <summary>
        /// Builds the whole page as a constant head, then one block per typed child of
        /// poAllMeasurements, then a script that registers the animation timer. When the tree has
        /// no poAllMeasurements entry, only the head string is returned.
        /// </summary>
        private string makeGrath(XMLGrapthData grathData)
        {
            // The animate script alternates between a hold phase and a flip phase. With 1.1 s
            // spread over 20 steps, each tick is 0.055 s, and a hold lasts 2 / 0.055, about 36
            // ticks. During a flip, _animation_step walks from +20 to -20 or back. Each listed
            // tile's height is scaled by |step|/20, with top and bottom margins filling the rest,
            // so the tile shrinks to its middle and regrows. A step of zero or more shows the
            // _front div; a negative step shows the _back div. Full heights are measured once, on
            // the first flip.
            string HTML = "<html><head><link rel='stylesheet' type='text / css' href='//fonts.googleapis.com/css?family=Maven+Pro' /><!-- START OF HEAD -->\n" +
                "<!-- flip panel styles -->\n" +
                "<style type=\"text/css\">\n" +
                "    .meas_title, .meas_date, .meas_meas, .meas_unit, .meas_vlevel, .animate_back, .meas_exclaim{color:white; font-family: 'Maven Pro';}\n" +
                "    .meas_title{text-align: center;vertical-align: middle;margin:.3em 0 2em .5em;line-height: 40px;}\n" +
                "    .meas_meas{ clear:both;margin:.3em 0 2em .5em;padding:0;line-height:0.8em;}\n" +
                "    .meas_meas_meas{ line-height:1em;}\n" +
                "    .meas_date{clear:both;margin:1em .5em 0 0;padding:0;line-height: 1em;text-align: right;}\n" +
                "    .meas_meas_unit{margin:0;padding:0;}\n" +
                "    .meas_vlevel{margin:.3em 0 2em .5em;line-height:1em}\n" +
                "    .meas_exclaim{float:right;margin:.2em .2em 0 0;line-height: 1em; font-size:200%;}\n" +
                "</style>\n" +
                "\n" +
                "<style type=\"text/css\">\n" +
                "    .animate_back{display:none;}    /*Hide back of tile*/\n" +
                "    .animate{overflow:hidden; float:left;clear:both;width:100%;height:100%}\n" +
                "</style>\n" +
                "<script type=\"text/javascript\">\n" +
                "    var animations = []; //ids of divs to animate\n" +
                "    var animation_speed = 1.1;  //Seconds spent doing animation\n" +
                "    var animation_hold = 2;     //Seconds spent between animations\n" +
                "    var animation_num_steps = 20; //How many frames per animation\n" +
                "    \n" +
                "    var _animation_step = animation_num_steps;\n" +
                "    var _animation_dir = -1;\n" +
                "    var _animation_tick_period = animation_speed/animation_num_steps; //Animation step size in secs\n" +
                "    var _animation_wait_ticks = animation_hold/_animation_tick_period; //Num clock ticks per wait cycle\n" +
                "    var _animation_countdown = _animation_wait_ticks;\n" +
                "    var _animation_full_heights = [];\n" +
                "    var _animation_first_time = true;\n" +
                "    function animate(){\n" +
                "        if(_animation_countdown > 0){ //State is wait while showing tile\n" +
                "            _animation_countdown--;\n" +
                "            return;\n" +
                "        }\n" +
                "        //State is animating\n" +
                "        //First time init: find original full div heights\n" +
                "        if(_animation_first_time){\n" +
                "            for(var i=0; i<animations.length; i++){\n" +
                "                var key = animations[i];\n" +
                "                _animation_full_heights[key] = document.getElementById(key).clientHeight;\n" +
                "            }\n" +
                "            _animation_first_time = false;\n" +
                "        }\n" +
                "        //Animation logic:\n" +
                "        _animation_step += _animation_dir; //Advance animation 1 step\n" +
                "        if(_animation_step >= animation_num_steps || _animation_step <= -animation_num_steps){\n" +
                "            //Reached end of animation. Configure such that next tick enters hold state\n" +
                "            _animation_countdown = _animation_wait_ticks;\n" +
                "            _animation_dir = _animation_dir * -1;\n" +
                "        }\n" +
                "        for(var i=0; i<animations.length; i++){ //each tile needing animating\n" +
                "            var key = animations[i];\n" +
                "            var newheight = Math.round(Math.abs(_animation_step/animation_num_steps*_animation_full_heights[key])); \n" +
                "            var newmargintop = Math.round((_animation_full_heights[key]-newheight)/2); //Margin half of full height -current height\n" +
                "            var newmarginbottom = _animation_full_heights[key] - newmargintop - newheight; //So that things below down't move around either\n" +
                "            var newstyle = \"height:\"+newheight+\"px;margin-top:\"+newmargintop+\"px;margin-bottom:\"+newmarginbottom+\"px;\";" +
                "            document.getElementById(key).setAttribute(\"style\",newstyle); //Apply new height and top margin\n" +
                "            if(_animation_step>=0){ //show front of tile\n" +
                "                document.getElementById(key+'_front').setAttribute(\"style\",\"display:block;\");\n" +
                "                document.getElementById(key+'_back').setAttribute(\"style\",\"display:none;\");\n" +
                "            }else{ //Show back of tile\n" +
                "                document.getElementById(key+'_front').setAttribute(\"style\",\"display:none;\");\n" +
                "                document.getElementById(key+'_back').setAttribute(\"style\",\"display:block;\");\n" +
                "            }\n" +
                "        }\n" +
                "    }\n" +
                "    window.setInterval(animate,_animation_tick_period*1000);\n" +
                "</script>\n" +
                "\n" +

                "<script type=\"text/javascript\">\n" +
                "    function roundDate(timeStamp){\n" +
                "        timeStamp -= timeStamp % (24 * 60 * 60 * 1000);//subtract amount of time since midnight\n" +
                "        //timeStamp += new Date().getTimezoneOffset() * 60 * 1000;//add on the timezone offset\n" +
                "        return new Date(timeStamp);\n" +
                "    }\n" +
                "    \n" +
                "    function graph(canvas_id,x_data,y_data){\n" +
                "        var width = 300;\n" +
                "        var height = 200;\n" +
                "        var x_off = 25; //margin for labels\n"+
                "        var x_offr = 15;   //Right margin\n" +
                "        var y_off = 20;\n" +
                "        var num_x_ticks = 6; //(Only approx)\n" +
                "        var num_y_ticks = 5;\n" +
                "        \n" +
                "        var dot_radius = 4;  \n" +
                "        \n" +
                "        document.getElementById(canvas_id).innerHTML='<canvas id=\"canvas_'+canvas_id+'\" width=\"'+width+'\" height=\"'+height+'\"></canvas>';\n" +
                "        var canvas = document.getElementById('canvas_'+canvas_id);\n" +
                "        var context = canvas.getContext('2d');\n" +
                "        var valid = true;\n" +
                "        if(x_data.length != y_data.length){\n" +
                "            context.fillText('Invalid data',x_off*2,height/2);\n" +
                "            valid = false;\n" +
                "        }\n" +
                "        if(x_data.length <1 || y_data.length < 1){\n" +
                "            context.fillText('No measurements',x_off*2,height/2);\n" +
                "            valid = false;\n" +
                "        }\n" +
                "        if(valid){\n" +
                "            var min_date = roundDate(new Date(x_data[0]).getTime());\n" +
                "            if((new Date(x_data[0]).getTime() - min_date.getTime()) < 12*3600*1000)\n" +
                "                min_date = new Date(min_date.getTime()-(24*3600*1000)); //Push graph start back a day if min point is too close to axis\n" +
                "            var max_date = roundDate(new Date(x_data[x_data.length-1]).getTime() + (3600*24*1000));\n" +
                "            if((max_date.getTime()-new Date(x_data[x_data.length-1]).getTime()) < 12*3600*1000)\n" +
                "                max_date = new Date(max_date.getTime()+(24*3600*1000));\n" +
                "            var x_days = (max_date.getTime() - min_date.getTime()) / (3600*24*1000);\n" +
                "            x_days = Math.max(2,x_days);\n" +
                "            var px_per_day = (width-x_off-x_offr)/x_days;\n" +
                "            var max_y = Math.ceil(Math.max.apply(Math,y_data)*11/100)*10;\n" +
                "            var min_y = Math.floor(Math.min.apply(Math,y_data)*9/100)*10;\n" +
                "            var dy = max_y - min_y;\n" +
                "            var px_per_unit = (height-y_off) / dy;\n" +
                "\n" +
                "            //Scale points to graph\n" +
                "            var x_points = [];\n" +
                "            var y_points = [];\n" +
                "            for(var i=0; i<x_data.length; i++){\n" +
                "                var d = new Date(x_data[i]);\n" +
                "                var x1 = d.getTime() - min_date.getTime(); //ms since start of graph\n" +
                "                var thisx = Math.round(x1/(24*3600*1000)*px_per_day);\n" +
                "                x_points.push(thisx+x_off);\n" +
                "            }\n" +
                "            for(var i=0; i<y_data.length; i++){\n" +
                "                y_points.push(Math.round((max_y - y_data[i])*px_per_unit)); //Upside down, remember!\n" +
                "            }\n" +
                "\n" +
                "            //X axis ticks\n" +
                "            var days_per_tick = Math.round(x_days/num_x_ticks);\n" +
                "            days_per_tick = Math.max(1,days_per_tick);\n" +
                "            var y_intercept = min_date.getTime();\n" +
                "            for(var days=0; days<=x_days; days+=days_per_tick){\n" +
                "                var tick_x = Math.round(days * px_per_day) + x_off;\n" +
                "                var tick_date = new Date(y_intercept + (1000*24*3600*days));\n" +
                "                //Draw the tick\n" +
                "                context.beginPath();\n" +
                "                context.moveTo(tick_x, height-y_off + 3);\n" +
                "                context.lineTo(tick_x, height-y_off - 3);\n" +
                "                context.strokeStyle = 'black';\n" +
                "                context.stroke();\n" +
                "                //Extend as grid\n" +
                "                context.strokeStyle = '#DDDDDD';\n" +
                "                context.lineTo(tick_x, 1);\n" +
                "                context.stroke();\n" +
                "                //Label the tick\n" +
                "                var tick_label = tick_date.getDate()+'/'+(tick_date.getMonth()+1);\n" +
                "                context.font = \"12px Arial\";\n" +
                "                t_width2 = Math.round(context.measureText(tick_label).width/2);\n" +
                "                context.fillText(tick_label, tick_x-t_width2, height-6);\n" +
                "            }\n" +
                "\n" +
                "            //Y axis ticks\n" +
                "            var units_per_tick = Math.round(dy/num_y_ticks);\n" +
                "            for(var tick=min_y; tick<max_y; tick+=units_per_tick){\n" +
                "                var tick_y = Math.round(height - y_off -((tick-min_y)*px_per_unit));\n" +
                "                //Draw tick\n" +
                "                context.beginPath();\n" +
                "                context.moveTo(x_off-3, tick_y);\n" +
                "                context.lineTo(x_off+3, tick_y);\n" +
                "                context.strokeStyle = 'black';\n" +
                "                context.stroke();\n" +
                "                //Extend line as grid\n" +
                "                context.strokeStyle = '#DDDDDD';\n" +
                "                context.lineTo(width-x_offr-1, tick_y);\n" +
                "                context.stroke();\n" +
                "                //Label tick\n" +
                "                context.font = \"12px Arial\";\n" +
                "                var t_height2 = 3;\n" +
                "                context.fillText(tick, 0, tick_y + t_height2);\n" +
                "            }\n" +
                "\n" +
                "            //Join the dots first so that lines are hidden behind dots\n" +
                "            for(var i=0; i<x_points.length-1; i++){\n" +
                "                context.beginPath();\n" +
                "                context.moveTo(x_points[i],y_points[i]);\n" +
                "                context.lineTo(x_points[i+1],y_points[i+1])\n" +
                "                context.lineWidth = 2;\n" +
                "                context.strokeStyle = '#FF6600';\n" +
                "                context.stroke();\n" +
                "            }\n" +
                "\n" +
                "            //Draw graph points, filled with white to cover lines\n" +
                "            for(var i=0; i<x_points.length; i++){\n" +
                "                context.beginPath();\n" +
                "                context.arc(x_points[i], y_points[i], dot_radius, 0, 2*Math.PI);\n" +
                "                context.lineWidth = 2;\n" +
                "                context.strokeStyle = '#FF6600';\n" +
                "                context.fillStyle = '#FFFFFF';\n" +
                "                context.fill();\n" +
                "                context.stroke();\n" +
                "            }\n" +
                "        }\n" +
                "        \n" +
                "        //Graph area border last, on top of everything else:\n" +
                "        context.beginPath();\n" +
                "        context.moveTo(x_off,1);\n" +
                "        context.lineTo(x_off,height-y_off);\n" +
                "        context.lineTo(width-x_offr-1,height-y_off);\n" +
                "        context.lineTo(width-x_offr-1,1);\n" +
                "        context.lineTo(x_off,1);\n" +
                "        context.lineWidth = 2;\n" +
                "        context.strokeStyle = 'black';\n" +
                "        context.stroke();\n" +
                "        \n" +
                "    }\n" +
                "</script>\n" +
                "<!-- END OF HEAD -->" +
                "</head><body>";

            // Depth-first search of the parsed tree; null means the XML held no such section.
            grathData = MoveToNade("poAllMeasurements", grathData);

            if(grathData == null)
            {
                return HTML;
            }

            bool gotGrathData = false;

            string graths = "";
            if (grathData.hasNods)
            {
                int i = 0;
                foreach (XMLGrapthData measurement in grathData.childNode)
                {
                    // Children without a type entry are skipped and do not count toward the
                    // paragraph break below.
                    if (measurement.node.ContainsKey("type"))
                    {
                        switch (measurement.node["type"])
                        {
                            case "Last":
                                graths += getAnimation(measurement);
                                break;

                            case "Graph":
                                gotGrathData = true;
                                graths += getGraph(measurement);
                                break;
                        }

                        // Counts every typed child, including types other than Last and Graph, and
                        // adds a <p /> after each second one. Children 1 and 2 share a row, then a
                        // break, then 3 and 4, and so on.
                        i++;
                        if (i > 1)
                        {
                            i = 0;
                            graths += "<p />";
                        }
                    }
                }
            }

            // With no Graph entries, two placeholder charts for weight and body mass index are
            // placed in front of any tiles.
            if (!gotGrathData)
            {
                graths = getBlankGrapths() + graths;

            }

            // The tile and chart markup goes between the head and a script that registers animate
            // on the tick period.
            HTML += graths + "<script type=\"text/javascript\">" +
                            " window.setInterval(animate, _animation_tick_period * 1000);" +
                            "</script>" +
                            "</body></html>";


            return HTML;
        }

        /// <summary>
        /// Each block passes an empty x array and a two-value y array. graph() therefore finds
        /// differing lengths and an empty x, writes its message text on the canvas and draws only
        /// the border. The canvas replaces the "No Data Entered" text in the div.
        /// </summary>
        private string getBlankGrapths()
        {
            return "<!-- BEGIN GRAPH HTML -->" +
                    "<div>" +
                    "<p style=\"Text-align:center\">Weight (Kg)</p>" +
                    "        <div id=\"graph_1\">No Data Entered</div>" +
                    "        <script type=\"text/javascript\">" +
                    "            var x = [];" +
                    "            var y = [0, 100];" +
                    "            graph('graph_1',x,y);" +
                    "        </script>" +
                    "</div>" +
                    "<!-- END GRAPH HTML -->\t" +
                    "<!-- BEGIN GRAPH HTML -->" +
                    "<div>" +
                    "<p style=\"Text-align:center\">Body Mass Index (kg/m2)</p>" +
                    "        <div id=\"graph_2\">No Data Entered</div>" +
                    "        <script type=\"text/javascript\">" +
                    "            var x = [];" +
                    "            var y = [0, 100];" +
                    "            graph('graph_2',x,y);" +
                    "        </script>" +
                    "</div>" +
                    "<!-- END GRAPH HTML -->\t";
        }

        /// <summary>
        /// Depth-first search that checks a node before its children, taking children in list
        /// order. Returns the first node whose name matches, or null.
        /// </summary>
        private XMLGrapthData MoveToNade(string name, XMLGrapthData grathData)
        {
            if(grathData == null)
            {
                return null;
            }

            if (GarnelorXamarinApplication.strEq(name, grathData.nodName, true))
            {
                return grathData;
            }


            if (grathData.hasNods)
            {
                foreach (XMLGrapthData Node in grathData.childNode)
                {
                    // The recursive result is either a matching node or null; grathData is reused
                    // to hold it.
                    grathData = MoveToNade(name, Node);

                    if(grathData != null)
                    {
                        
                        if (GarnelorXamarinApplication.strEq(name, grathData.nodName, true))
                        {

                            return grathData;
                        }
                    }
                    
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one flip tile for a measurement of type Last. Description and unit come from the
        /// measurement entry itself. Value, date and alert fields come from the entry reached by
        /// repeatedly taking the first child. Element ids and background color come from
        /// vMeasurementTypeCode.
        /// </summary>
        private string getAnimation(XMLGrapthData grathData)
        {
            string animation = "";
            string measurementDescription = "", unit = "", measurement = "", measurement2 = "", date = "", vLevel = "", vExplanation = "", measurementTypeCode = "";

            measurementDescription = grathData.node.ContainsKey("measurementTypeDescription") ? grathData.node["measurementTypeDescription"] : "";

            unit = grathData.node.ContainsKey("unit") ? " " + grathData.node["unit"] : "";

            // Stops at the first node without children; later siblings at each level are ignored.
            while (grathData.hasNods)
            {
                // assume only one child node
                grathData = grathData.childNode[0];
            }

            measurement = grathData.node.ContainsKey("measurement_1") ? grathData.node["measurement_1"] : "";

            measurement2 = grathData.node.ContainsKey("measurement_2") ? "/" + grathData.node["measurement_2"] : "";
            // Hack for BP only
            if (String.Compare(measurement2, "/0.00") == 0)
            {
                measurement2 = "";
            }

            date = grathData.node.ContainsKey("recordedDateTime") ? grathData.node["recordedDateTime"] : "";
            // Keeps the part before 'T' and splits it on '-'. With at least three parts, the first
            // three are reversed into day-month-year order; otherwise the original text is shown
            // as is, including an empty date.
            var fixDate = date.Split('T')[0].Split('-');
            if (fixDate.Length > 2)
            {
                date = fixDate[2] + "-" + fixDate[1] + "-" + fixDate[0];
            }

            vLevel = grathData.node.ContainsKey("vLevel") ? grathData.node["vLevel"] : "";
            vExplanation = grathData.node.ContainsKey("vTriggerDescription") ? grathData.node["vTriggerDescription"] : "";
            measurementTypeCode = grathData.node.ContainsKey("vMeasurementTypeCode") ? grathData.node["vMeasurementTypeCode"] : "";


            // Codes H, 1, 2 and 3 get their own background; any other code, an empty one included,
            // gets the fallback color.
            var codeTile = new Dictionary<string, string>();
            codeTile.Add("H", "#0B00D6");
            codeTile.Add("1", "#00AD20");
            codeTile.Add("2", "#FF7E2E");
            codeTile.Add("3", "#7300FF");

            var backColor = codeTile.ContainsKey(measurementTypeCode) ? codeTile[measurementTypeCode] : "#A00A00";

            measurementDescription = HtmlText(measurementDescription);
            unit = HtmlText(unit);
            measurement = HtmlText(measurement);
            measurement2 = HtmlText(measurement2);
            vLevel = HtmlText(vLevel);
            date = HtmlText(date);
            // Tested before encoding. A non-empty explanation decides whether the tile joins the
            // flip animation and gets the ! marker.
            bool hasExplanation = vExplanation.Length > 0;
            vExplanation = HtmlText(vExplanation);
            // The code is encoded twice, HtmlText for id attributes and JsText for script strings.
            // The browser decodes both back to the same text, so getElementById in the scripts
            // finds the tile's elements.
            string codeAttr = HtmlText(measurementTypeCode);
            string codeJs = JsText(measurementTypeCode);


            animation = "<!-- BEGIN ANIMATED TILE HTML -->" +
                                   "                   <div style=\"width:170px;height:210px;float:left;margin-bottom:10px;margin-left:10px;\">" +
                                       "                       <div id=\"animate_" + codeAttr + "\" class=\"animate\">" +
                                           "                           <div style='height:100%;width:100%;background-color:" + backColor + ";'>" +
                                                "                                <div id=\"animate_" + codeAttr + "_front\">" +
                                                   "                                   <p class=\"meas_exclaim\" id=\"exclaim_" + codeAttr + "\"></p>" +
                                                   "                                   <p> </p>" +
                                                   "                                   <p class=\"meas_title\">" + measurementDescription + "</p>" +
                                                   "                                   <p class=\"meas_meas\">" +
                                                       "                                       <span class=\"meas_meas_meas\">" + measurement + measurement2 + "</span><span class=\"meas_meas_unit\">" + unit + "</span>" +
                                                   "                                   </p>" +
                                                   "                                   <p class=\"meas_vlevel\">" + vLevel + "</p>" +
                                                   "                                   <p class=\"meas_date\">" + date + "</p>,<br /><p> </p>" +
                                               "                               </div>" +
                                               "                               <div id=\"animate_" + codeAttr + "_back\" class=\"animate_back\">" +
            "            Note: " + measurementDescription + " <br/>" + vExplanation +
                                               "                               </div>" +
                                           "                           </div>" +
                                       "                       </div>" +
                                   "                   </div>" +
                                   "<!-- END ANIMATED TILE HTML -->";
            // Only tiles with an explanation flip. Their outer div id is pushed into the
            // animations array that animate() reads, and the ! is written into the exclaim
            // paragraph. The inline script comes after the tile markup, so that paragraph already
            // exists when it runs.
            if (hasExplanation)
            {
                animation += "<script type='text/javascript'>" +
                                    "animations.push( 'animate_" + codeJs + "');" +
                                    " document.getElementById('exclaim_" + codeJs + "').innerHTML='<span style=\"float:right;\">!</span>';" +
                                "</script>";
            }

            return animation;
        }

        /// <summary>
        /// Builds one chart block for a measurement of type Graph. The title is "description
        /// (unit)" only when both entries exist. The chart div id is graph_ plus
        /// measurementTypeCode, a different entry from the vMeasurementTypeCode used by tiles.
        /// </summary>
        private string getGraph(XMLGrapthData grathData)
        {
            string recordtype = "";
            string measurementTypeCode = "";
            if ( grathData.node.ContainsKey("measurementTypeDescription") && grathData.node.ContainsKey("unit"))
            {
               
                recordtype = grathData.node["measurementTypeDescription"] + " (" + grathData.node["unit"] + ")";
                
            }

            if (grathData.node.ContainsKey("measurementTypeCode"))
            {
                measurementTypeCode = grathData.node["measurementTypeCode"];
            }

            // Readings are taken from the children of the first child, so the expected shape is
            // measurement, then one list node, then one node per reading. A measurement with no
            // children is used as is and yields no points.
            grathData = (grathData.hasNods == true) ? grathData.childNode[0] : grathData;

            string dates = "", measurements = "";
            if (grathData.hasNods)
            {
                foreach (XMLGrapthData measurement in grathData.childNode)
                {
                    // Readings missing either field are skipped, keeping x and y the same length.
                    // Dates become quoted strings for new Date() in the script; values become
                    // numbers where they parse.
                    if (measurement.node.ContainsKey("measurement_1") && measurement.node.ContainsKey("recordedDateTime"))
                    {
                        dates += "'" + JsText(measurement.node["recordedDateTime"]) + "',";
                        measurements += JsNumber(measurement.node["measurement_1"]) + ",";
                    }
                }

                // Removes the trailing comma left by the loop; both strings gain one entry per
                // kept reading, so they are trimmed together.
                if (dates.Length > 0)
                {
                    dates = dates.Remove(dates.Length - 1);
                    measurements = measurements.Remove(measurements.Length - 1);
                }
                
            }

            // In graph(), the x axis spans whole days. The first date is rounded down to a UTC
            // midnight, a day earlier if the point is under 12 hours past it; the last date is
            // rounded up likewise. The span is at least two days, spread over 260 px. The y axis
            // runs from min*0.9 rounded down to a multiple of 10 up to max*1.1 rounded up to one.
            // Readings 70 and 80 give 60 to 90, so 180 px / 30 gives 6 px per unit. The first and
            // last x values set the date range, so readings are expected oldest first.
            return "<!-- BEGIN GRAPH HTML -->" +
                    "<div>" +
                    "<p style=\"Text-align:center\">" + HtmlText(recordtype) + "</p>" +
                    "        <div id=\"graph_" + HtmlText(measurementTypeCode) + "\"></div>" +
                    "        <script type=\"text/javascript\">" +
                    "            var x = [" + dates + "];" +
                    "            var y = [" + measurements + "];" +
                    "            graph('graph_" + JsText(measurementTypeCode) + "',x,y);" +
                    "        </script>" +
                    "</div>" +
                    "<br/>" +
                    "<!-- END GRAPH HTML -->\t";
        }

        /// <summary>
        /// Null becomes empty; WebUtility.HtmlEncode then turns characters such as &lt;, &amp; and
        /// quotes into entities, so XML text shows as text in the page.
        /// </summary>
        private static string HtmlText(string value)
        {
            return System.Net.WebUtility.HtmlEncode(value ?? "");
        }

        private static string JsText(string value)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in value ?? "")
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == ':' || c == '.' || c == '_')
                    sb.Append(c);
                else
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Text that parses as a double under the invariant culture is written back with round-trip
        /// formatting: 72.50 becomes 72.5 and 1e3 becomes 1000. Anything else becomes a
        /// JsText-escaped quoted string, so the y array entry is still a JS literal.
        /// </summary>
        private static string JsNumber(string value)
        {
            double d;
            if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
            {
                return d.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            }
            return "'" + JsText(value) + "'";
        }

        /// <summary>
        /// Recursive search that stores a match in the parentNode field and does not descend below
        /// it. The search itself continues, so among several matches the last one visited is kept.
        /// The parameter shadows the field, hence this.parentNode for the write.
        /// </summary>
        private void MoveToNode(XmlNode parentNode)
        {
            if (parentNode.Name == NodeName)
            {
                this.parentNode = parentNode;
                return;
            }
            //*Loop through all child nodes for this node.
            if (parentNode.HasChildNodes)
            {    
                foreach (XmlNode Node in parentNode.ChildNodes)
                {
                    MoveToNode(Node);
                }
            }

            //*Loop through all nodes enumerated by this node.
            foreach (XmlNode Child in parentNode)
            {
                MoveToNode(Child);
            }
        }

        /// <summary>
        /// Simplified copy of an XML element. nodName holds the element name, node maps leaf child
        /// names to their text, and childNode holds child elements that have structure of their
        /// own.
        /// </summary>
        public class XMLGrapthData
        {
            public string nodName = "";
            public Dictionary<string, string> node = new Dictionary<string, string>(); // single values for lables, values etc
            public List<XMLGrapthData> childNode = new List<XMLGrapthData>(); //lists  for dates values etc

            public XMLGrapthData()
            {

            }

            public bool hasNods
            {
                get
                {
                    return this.childNode.Count > 0 ?  true : false;
                }
            }



            /// <summary>
            /// Fills this instance from Node, which becomes the root of the tree; the private
            /// overload classifies its children.
            /// </summary>
            public void popData(XmlNode Node)
            {
                popData(Node, this);
            }

            /// <summary>
            /// A child with more than one child node becomes a nested entry. So does a child whose
            /// only child has more than one child node, which covers a single wrapper around a
            /// list. Any other child is stored as name to InnerText, so &lt;unit&gt;kg&lt;/unit&gt;
            /// gives node["unit"] = "kg". An element with no children is stored in its own map
            /// under its own name.
            /// </summary>
            private XMLGrapthData popData(XmlNode Node, XMLGrapthData grapthData)
            {
                try
                {
                    grapthData.nodName = Node.Name;
                    if (Node.HasChildNodes)
                    {

                        // loop nodes looking for vaild fields 
                        foreach (XmlNode c in Node.ChildNodes)
                        {

                            if (c.HasChildNodes && c.ChildNodes.Count > 1)
                            {
                                // Nested entries are built on fresh instances and appended, so
                                // childNode keeps document order.
                                grapthData.childNode.Add(popData(c, new XMLGrapthData()));
                            }
                            else if (c.ChildNodes[0] != null && c.ChildNodes[0].HasChildNodes && c.ChildNodes[0].ChildNodes.Count > 1 )
                            {
                                grapthData.childNode.Add(popData(c, new XMLGrapthData()));
                            }
                            else
                            {

                                // Add throws on a name already in the map; the catch then ends
                                // this element's loop and keeps the entries gathered before it.
                                grapthData.node.Add(c.Name, (c.InnerText == null) ? "" : c.InnerText);
                            }
                        }
                    }else{

                        grapthData.node.Add(Node.Name, (Node.InnerText == null) ? "" : Node.InnerText);
                    }

                }
                catch (Exception e)
                {
                    // do nothing
                }
                // Returned even after an exception, so the caller always gets back the object it
                // passed in, possibly only partly filled.
                return grapthData;
            }

        }
    }
}
