// The JavaScript agent that AutomateWebHandler injects into the page: it finds elements by
// query and runs web commands on them, answering in the protocol's result format.
var app_telerik_testing_js_agent = (function () {
    var SUCCESS_CODE = 100, FAILURE_CODE = 200;

    // A query is {class: tag name, properties: [{Key, Value}], index}; out of range gives the first.
    function find(query) {
        var all = document.getElementsByTagName("*"), found = [], i, j, matches;
        for (i = 0; i < all.length; i++) {
            matches = !query["class"] || all[i].tagName.toLowerCase() === String(query["class"]).toLowerCase();
            for (j = 0; matches && query.properties && j < query.properties.length; j++) {
                matches = all[i][query.properties[j].Key] === query.properties[j].Value;
            }
            if (matches) {
                found.push(all[i]);
            }
        }
        return found.length === 0 ? null : found[query.index > 0 && query.index < found.length ? query.index : 0];
    }

    function answer(code, reason, value) {
        var message = { result: { code: code, reason: reason } };
        if (value !== undefined) {
            message.value = value;
        }
        return JSON.stringify(message);
    }

    return {
        elementExists: function (query) {
            return find(query) !== null;
        },

        executeMessage: function (webCommand) {
            var params = webCommand.params || {};
            var target = params.query ? find(params.query) : document;
            if (target === null) {
                return answer(FAILURE_CODE, "Element not found.");
            }
            switch (webCommand.cmd) {
                case "click":
                    target.click();
                    return answer(SUCCESS_CODE, "success");
                case "getProperty":
                    return answer(SUCCESS_CODE, "success", target[params.name]);
                case "setProperty":
                    target[params.name] = params.value;
                    return answer(SUCCESS_CODE, "success");
                default:
                    return answer(FAILURE_CODE, "'" + webCommand.cmd + "' is not a recognized web command.");
            }
        }
    };
})();
